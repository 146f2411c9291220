/*
 * Groups plate change data, namely a flag, a count and a list of change details, each mapped to a
 * JSON key and set through the inherited SetField.
 */
using Newtonsoft.Json;

namespace GalveTor
{
    public class VehicleCheckPlateChange :BaseBindableObject
    {
        #region PropertiesMapping
        private bool _IsChanged;
        /// <summary>
        /// Set on its own; nothing here keeps it equal to Details.Count.
        /// </summary>
        private int _QtyChanges;
        /// <summary>
        /// Starts as an empty collection so Details is not null before data arrives; under
        /// Json.NET's default reuse of existing objects, deserialization adds items to this
        /// instance instead of replacing it.
        /// </summary>
        private RangeObservableCollection<VehicleCheckPlateDetail> _Details = new RangeObservableCollection<VehicleCheckPlateDetail>();
        [JsonProperty(PropertyName = "IsChanged")]
        public bool IsChanged { get { return _IsChanged; } set { SetField(ref _IsChanged, value); } }

        [JsonProperty(PropertyName = "QtyChanges")]
        public int QtyChanges { get { return _QtyChanges; } set { SetField(ref _QtyChanges, value); } }

        [JsonProperty(PropertyName = "Details")]
        public RangeObservableCollection<VehicleCheckPlateDetail> Details { get { return _Details; } set { SetField(ref _Details, value); } }
        #endregion

    }
}
