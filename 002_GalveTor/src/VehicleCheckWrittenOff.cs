/*
 * Pairs a written-off flag with a list of VehicleCheckWrittenOffDetail records, each property
 * JSON-mapped and set through the inherited SetField.
 */
using Newtonsoft.Json;

namespace GalveTor
{
    public class VehicleCheckWrittenOff: BaseBindableObject
    {
        #region PropertiesMapping

        private bool _IsWrittenOff;
        /// <summary>
        /// Created empty so it is not null before loading; the flag is not kept in step with
        /// whether the list has items.
        /// </summary>
        private RangeObservableCollection<VehicleCheckWrittenOffDetail> _Details = new RangeObservableCollection<VehicleCheckWrittenOffDetail>();
        [JsonProperty(PropertyName = "IsWrittenOff")]
        public bool IsWrittenOff { get { return _IsWrittenOff; } set { SetField(ref _IsWrittenOff, value); } }

        [JsonProperty(PropertyName = "Details")]
        public RangeObservableCollection<VehicleCheckWrittenOffDetail> Details { get { return _Details; } set { SetField(ref _Details, value); } }

        #endregion

    }
}
