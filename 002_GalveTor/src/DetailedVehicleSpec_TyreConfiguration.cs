/*
 * Describes one tyre fitment as size, load, speed, pressure and restriction strings plus three
 * flags, each bound to a same-named JSON key by Newtonsoft.Json and stored through the inherited
 * SetField. Each string starts as "Not Available" and each flag as false, so an omitted key can't
 * be told apart from an explicit "Not Available" or false. The option type holds one of these for
 * the front and one for the rear.
 */
namespace GalveTor
{
    public class DetailedVehicleSpec_TyreConfiguration : BaseBindableObject
    {
        /// <summary>
        /// Width, Ratio and Rim are separate parts of a tyre size. Nothing here joins them, so a
        /// display like "205/55 R16" must be built by the caller.
        /// </summary>
        private string _Width = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Width")]
        public string Width
        {
            get { return _Width; }
            set { SetField(ref _Width, value); }
        }
        private string _Ratio = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Ratio")]
        public string Ratio
        {
            get { return _Ratio; }
            set { SetField(ref _Ratio, value); }
        }
        /// <summary>
        /// Unlike the option-level Rim, this setter stores the value unchanged and adds no trailing
        /// quote mark.
        /// </summary>
        private string _Rim = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Rim")]
        public string Rim
        {
            get { return _Rim; }
            set { SetField(ref _Rim, value); }
        }
        private string _LoadIndex = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "LoadIndex")]
        public string LoadIndex
        {
            get { return _LoadIndex; }
            set { SetField(ref _LoadIndex, value); }
        }
        private string _SpeedRating = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "SpeedRating")]
        public string SpeedRating
        {
            get { return _SpeedRating; }
            set { SetField(ref _SpeedRating, value); }
        }
        /// <summary>
        /// KmhLimit and MphLimit are independent strings; neither is converted from SpeedRating or
        /// from the other.
        /// </summary>
        private string _KmhLimit = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "KmhLimit")]
        public string KmhLimit
        {
            get { return _KmhLimit; }
            set { SetField(ref _KmhLimit, value); }
        }
        private string _MphLimit = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MphLimit")]
        public string MphLimit
        {
            get { return _MphLimit; }
            set { SetField(ref _MphLimit, value); }
        }
        private string _Restrictions = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Restrictions")]
        public string Restrictions
        {
            get { return _Restrictions; }
            set { SetField(ref _Restrictions, value); }
        }
        /// <summary>
        /// Standard and laden pressures are stored as given, with no unit, and a source that omits
        /// one leaves the placeholder in place.
        /// </summary>
        private string _PressureStandard = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "PressureStandard")]
        public string PressureStandard
        {
            get { return _PressureStandard; }
            set { SetField(ref _PressureStandard, value); }
        }
        private string _PressureLaden = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "PressureLaden")]
        public string PressureLaden
        {
            get { return _PressureLaden; }
            set { SetField(ref _PressureLaden, value); }
        }

        /// <summary>
        /// A JSON false and a missing key both end as false, so these flags cannot record that the
        /// data is unknown.
        /// </summary>
        private bool _ReInforced;
        [Newtonsoft.Json.JsonProperty(PropertyName = "ReInforced")]
        public bool ReInforced
        {
            get { return _ReInforced; }
            set { SetField(ref _ReInforced, value); }
        }
        private bool _Commercial;
        [Newtonsoft.Json.JsonProperty(PropertyName = "Commercial")]
        public bool Commercial
        {
            get { return _Commercial; }
            set { SetField(ref _Commercial, value); }
        }
        private bool _ColdWeather;
        [Newtonsoft.Json.JsonProperty(PropertyName = "ColdWeather")]
        public bool ColdWeather
        {
            get { return _ColdWeather; }
            set { SetField(ref _ColdWeather, value); }
        }
    }
}
