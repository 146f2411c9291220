/*
 * Records one stolen-vehicle report from the Miaftr source: a flag, Vin and Vrm identifiers, make
 * and model strings, and an optional theft date. Each value sits in a private field behind a
 * JSON-mapped property whose setter calls the inherited SetField.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckStolenMiaftr : BaseBindableObject
    {
        #region PropertiesMapping

        /// <summary>
        /// Separate from VehicleCheckStolen.IsStolen; no code here links the two flags.
        /// </summary>
        private bool _IsStolen;
        private string _Vin;
        private string _Vrm;
        private string _Make;
        private string _Model;
        private DateTime? _TheftDate;
        [JsonProperty(PropertyName = "IsStolen")]
        public bool IsStolen { get { return _IsStolen; } set { SetField(ref _IsStolen, value); } }

        [JsonProperty(PropertyName = "Vin")]
        public string Vin { get { return _Vin; } set { SetField(ref _Vin, value); } }

        [JsonProperty(PropertyName = "Vrm")]
        public string Vrm { get { return _Vrm; } set { SetField(ref _Vrm, value); } }

        [JsonProperty(PropertyName = "Make")]
        public string Make { get { return _Make; } set { SetField(ref _Make, value); } }

        [JsonProperty(PropertyName = "Model")]
        public string Model { get { return _Model; } set { SetField(ref _Model, value); } }

        [JsonProperty(PropertyName = "TheftDate")]
        public DateTime? TheftDate { get { return _TheftDate; } set { SetField(ref _TheftDate, value); } }


        #endregion

    }
}
