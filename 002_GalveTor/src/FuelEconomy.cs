/*
 * Holds ten fuel-economy figures and labels, all as strings, each written through the inherited
 * SetField with the property name as a literal and mapped to a JSON key equal to that name.
 * Imperial urban, extra-urban and combined figures sit beside metric combined and extra-urban
 * ones, with no metric urban property. Nothing converts between units or checks that the figures
 * agree. EnvironmentalInformation creates one instance for its FuelEconomy property.
 */
namespace GalveTor
{
    /// <summary>
    /// Getters return the backing fields directly; setters add no checks before calling SetField.
    /// </summary>
    public class FuelEconomy : BaseBindableObject
    {
        #region Publics

        #region Properties

        // 1. ImperialUrbanEconomy
        private string _ImperialUrbanEconomy;
        /// <summary>
        /// Numbers are kept as text, so a value such as "45.6" stays a string, and any arithmetic
        /// needs parsing by the caller.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ImperialUrbanEconomy")]
        public string ImperialUrbanEconomy
        {
            get
            {
                return this._ImperialUrbanEconomy;
            }
            set
            {
                this.SetField<string>(ref this._ImperialUrbanEconomy, value, "ImperialUrbanEconomy");
            }
        }

        // 2. MetricCombinedEconomy
        private string _MetricCombinedEconomy;
        /// <summary>
        /// Metric and imperial values are separate fields, and setting one does not update its
        /// counterpart.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "MetricCombinedEconomy")]
        public string MetricCombinedEconomy
        {
            get
            {
                return this._MetricCombinedEconomy;
            }
            set
            {
                this.SetField<string>(ref this._MetricCombinedEconomy, value, "MetricCombinedEconomy");
            }
        }

        // 3. MetricExtraUrbanEconomy
        private string _MetricExtraUrbanEconomy;
        [Newtonsoft.Json.JsonProperty(PropertyName = "MetricExtraUrbanEconomy")]
        public string MetricExtraUrbanEconomy
        {
            get
            {
                return this._MetricExtraUrbanEconomy;
            }
            set
            {
                this.SetField<string>(ref this._MetricExtraUrbanEconomy, value, "MetricExtraUrbanEconomy");
            }
        }

        // 4. Co2Economy
        private string _Co2Economy;
        /// <summary>
        /// Co2Economy is not linked to EnvironmentalInformation.Co2OutputOfVehicle; each is set on
        /// its own.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Co2Economy")]
        public string Co2Economy
        {
            get
            {
                return this._Co2Economy;
            }
            set
            {
                this.SetField<string>(ref this._Co2Economy, value, "Co2Economy");
            }
        }

        // 5. VehicleDescriptionEconomy
        private string _VehicleDescriptionEconomy;
        [Newtonsoft.Json.JsonProperty(PropertyName = "VehicleDescriptionEconomy")]
        public string VehicleDescriptionEconomy
        {
            get
            {
                return this._VehicleDescriptionEconomy;
            }
            set
            {
                this.SetField<string>(ref this._VehicleDescriptionEconomy, value, "VehicleDescriptionEconomy");
            }
        }

        // 6. FuelDescriptionEconomy
        private string _FuelDescriptionEconomy;
        [Newtonsoft.Json.JsonProperty(PropertyName = "FuelDescriptionEconomy")]
        public string FuelDescriptionEconomy
        {
            get
            {
                return this._FuelDescriptionEconomy;
            }
            set
            {
                this.SetField<string>(ref this._FuelDescriptionEconomy, value, "FuelDescriptionEconomy");
            }
        }

        // 7. Fuel12kEconomy
        private string _Fuel12kEconomy;
        /// <summary>
        /// A string like the rest; nothing here computes it from the other economy figures.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Fuel12kEconomy")]
        public string Fuel12kEconomy
        {
            get
            {
                return this._Fuel12kEconomy;
            }
            set
            {
                this.SetField<string>(ref this._Fuel12kEconomy, value, "Fuel12kEconomy");
            }
        }

        // 8. ModelEconomy
        private string _ModelEconomy;
        [Newtonsoft.Json.JsonProperty(PropertyName = "ModelEconomy")]
        public string ModelEconomy
        {
            get
            {
                return this._ModelEconomy;
            }
            set
            {
                this.SetField<string>(ref this._ModelEconomy, value, "ModelEconomy");
            }
        }

        // 9. ImperialExtraUrbanEconomy
        private string _ImperialExtraUrbanEconomy;
        /// <summary>
        /// Newtonsoft.Json matches JSON keys by name, not by position, so the order of properties
        /// here does not affect reading.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ImperialExtraUrbanEconomy")]
        public string ImperialExtraUrbanEconomy
        {
            get
            {
                return this._ImperialExtraUrbanEconomy;
            }
            set
            {
                this.SetField<string>(ref this._ImperialExtraUrbanEconomy, value, "ImperialExtraUrbanEconomy");
            }
        }

        // 10. ImperialCombinedEconomy
        private string _ImperialCombinedEconomy;
        [Newtonsoft.Json.JsonProperty(PropertyName = "ImperialCombinedEconomy")]
        public string ImperialCombinedEconomy
        {
            get
            {
                return this._ImperialCombinedEconomy;
            }
            set
            {
                // The value is passed unchanged, with no null or format check.
                this.SetField<string>(ref this._ImperialCombinedEconomy, value, "ImperialCombinedEconomy");
            }
        }
        #endregion

        #endregion
    }
}
