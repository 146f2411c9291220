/*
 * Holds a single JSON-mapped flag, IsUnscrapped, stored in a private field and set through the
 * inherited SetField.
 */
using Newtonsoft.Json;

namespace GalveTor
{
    public class VehicleCheckUnscrapped :BaseBindableObject
    {
        #region PropertiesMapping

        private bool _IsUnscrapped;
        [JsonProperty(PropertyName = "IsUnscrapped")]
        public bool IsUnscrapped { get { return _IsUnscrapped; } set { SetField(ref _IsUnscrapped, value); } }

        #endregion
    }
}
