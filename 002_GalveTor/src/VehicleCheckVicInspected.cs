/*
 * Holds a test outcome as two flags and an optional test date, all JSON-mapped and set through the
 * inherited SetField.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class VehicleCheckVicInspected : BaseBindableObject
    {
        #region PropertiesMapping

        private bool _HasVicTestResult;
        /// <summary>
        /// Because this is a plain bool, false here cannot by itself show whether a result exists,
        /// so check HasVicTestResult first.
        /// </summary>
        private bool _VicTestResult;
        private DateTime? _TestDate;
        [JsonProperty(PropertyName = "HasVicTestResult")]
        public bool HasVicTestResult { get { return _HasVicTestResult; } set { SetField(ref _HasVicTestResult, value); } }

        [JsonProperty(PropertyName = "VicTestResult")]
        public bool VicTestResult { get { return _VicTestResult; } set { SetField(ref _VicTestResult, value); } }

        [JsonProperty(PropertyName = "TestDate")]
        public DateTime? TestDate { get { return _TestDate; } set { SetField(ref _TestDate, value); } }

        #endregion
    }
}
