/*
 * Holds emission and fuel-economy data as two strings, a HasFuelEconomyData flag and a nested
 * FuelEconomy object. All are written through the inherited SetField and mapped to JSON keys equal
 * to their names. The FuelEconomy field starts as a new instance, so a fresh object can be read
 * into without a null check, and the flag is stored independently of whatever that nested object
 * holds.
 */
namespace GalveTor
{
    public class EnvironmentalInformation : BaseBindableObject
    {
        #region Publics

        #region Properties

        // 1. Co2LetterMarker
        private string _Co2LetterMarker;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Co2LetterMarker")]
        public string Co2LetterMarker
        {
            get
            {
                return this._Co2LetterMarker;
            }
            set
            {
                this.SetField<string>(ref this._Co2LetterMarker, value, "Co2LetterMarker");
            }
        }

        // 2. Co2OutputOfVehicle
        private string _Co2OutputOfVehicle;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Co2OutputOfVehicle")]
        public string Co2OutputOfVehicle
        {
            get
            {
                return this._Co2OutputOfVehicle;
            }
            set
            {
                this.SetField<string>(ref this._Co2OutputOfVehicle, value, "Co2OutputOfVehicle");
            }
        }

        // 3. HasFuelEconomyData
        private bool _HasFuelEconomyData;
        /// <summary>
        /// HasFuelEconomyData is a plain bool that reads false until set; nothing here updates it
        /// when FuelEconomy is assigned.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "HasFuelEconomyData")]
        public bool HasFuelEconomyData
        {
            get
            {
                return this._HasFuelEconomyData;
            }
            set
            {
                this.SetField<bool>(ref this._HasFuelEconomyData, value, "HasFuelEconomyData");
            }
        }

        // 4. FuelEconomy
        private FuelEconomy _FuelEconomy = new FuelEconomy();
        /// <summary>
        /// Assigning replaces the whole FuelEconomy reference rather than copying values into the
        /// existing one, and null is passed to SetField like any other value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "FuelEconomy")]
        public FuelEconomy FuelEconomy
        {
            get { return this._FuelEconomy; }
            set
            {
                this.SetField<FuelEconomy>(ref this._FuelEconomy, value, "FuelEconomy");
            }
        }

        #endregion

        #endregion
    }
}
