/*
 * Combines an overall stolen flag with two nested reports, one Miaftr and one Police, each
 * JSON-mapped and set through the inherited SetField.
 */
using Newtonsoft.Json;

namespace GalveTor
{
    public class VehicleCheckStolen : BaseBindableObject
    {
        #region PropertiesMapping
        /// <summary>
        /// Stored on its own; it is not computed from Miaftr.IsStolen or Police.IsStolen.
        /// </summary>
        private bool _IsStolen;
        /// <summary>
        /// Both nested reports are created up front, so callers do not meet null before data is
        /// loaded.
        /// </summary>
        private VehicleCheckStolenMiaftr _Miaftr = new VehicleCheckStolenMiaftr();
        private VehicleCheckStolenPolice _Police = new VehicleCheckStolenPolice();
        [JsonProperty(PropertyName = "IsStolen")]
        public bool IsStolen { get { return _IsStolen; } set { SetField(ref _IsStolen, value); } }

        [JsonProperty(PropertyName = "Miaftr")]
        public VehicleCheckStolenMiaftr Miaftr { get { return _Miaftr; } set { SetField(ref _Miaftr, value); } }

        [JsonProperty(PropertyName = "Police")]
        public VehicleCheckStolenPolice Police { get { return _Police; } set { SetField(ref _Police, value); } }
        #endregion

    }
}
