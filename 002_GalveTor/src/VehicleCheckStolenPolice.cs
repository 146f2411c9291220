/*
 * Records a police stolen-vehicle report: the force, the report type and the creation date,
 * alongside model, Vrm, Vin and make strings, plus its own stolen flag. Each value is held in a
 * private field and exposed through a property whose JSON key matches its name. Setters route
 * through the inherited SetField, and no property is derived from another.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckStolenPolice : BaseBindableObject
    {
        #region PropertiesMapping
        /// <summary>
        /// Not derived from the parent VehicleCheckStolen.IsStolen or from the Miaftr flag; each
        /// flag is set on its own.
        /// </summary>
        private bool _IsStolen;
        private string _PoliceForce;
        private string _ReportType;
        /// <summary>
        /// Nullable, so a report without a creation date deserializes to null instead of
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? _CreationDate;
        private string _Model;
        private string _Vrm;
        private string _Vin;
        private string _Make;
        [JsonProperty(PropertyName = "IsStolen")]
        public bool IsStolen { get { return _IsStolen; } set { SetField(ref _IsStolen, value); } }

        [JsonProperty(PropertyName = "PoliceForce")]
        public string PoliceForce { get { return _PoliceForce; } set { SetField(ref _PoliceForce, value); } }

        [JsonProperty(PropertyName = "ReportType")]
        public string ReportType { get { return _ReportType; } set { SetField(ref _ReportType, value); } }

        [JsonProperty(PropertyName = "CreationDate")]
        public DateTime? CreationDate { get { return _CreationDate; } set { SetField(ref _CreationDate, value); } }

        [JsonProperty(PropertyName = "Model")]
        public string Model { get { return _Model; } set { SetField(ref _Model, value); } }

        [JsonProperty(PropertyName = "Vrm")]
        public string Vrm { get { return _Vrm; } set { SetField(ref _Vrm, value); } }

        [JsonProperty(PropertyName = "Vin")]
        public string Vin { get { return _Vin; } set { SetField(ref _Vin, value); } }

        [JsonProperty(PropertyName = "Make")]
        public string Make { get { return _Make; } set { SetField(ref _Make, value); } }
        #endregion

    }
}
