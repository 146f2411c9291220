/*
 * Carries one section of engine, mass and trailer figures as plain strings, each mapped to a
 * same-named JSON key by Newtonsoft.Json and stored through the inherited SetField. Every field
 * starts as "Not Available", so a key absent from the deserialized JSON leaves that text in place
 * rather than null. An explicit value replaces it unchanged.
 */
namespace GalveTor
{
    public class DetailedVehicleSpec_Dvla : BaseBindableObject
    {
        /// <summary>
        /// Each property keeps its text as given, with no parsing, units or validation. Callers
        /// that compare or compute with these values must parse them and handle the placeholder
        /// themselves.
        /// </summary>
        private string _BodyStyle = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "BodyStyle")]
        public string BodyStyle
        {
            get { return _BodyStyle; }
            set { SetField(ref _BodyStyle, value); }
        }

        /// <summary>
        /// Cc and EngineSizeLitres are stored independently; nothing here derives one from the
        /// other or keeps them consistent.
        /// </summary>
        private string _Cc = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "Cc")]
        public string Cc
        {
            get { return _Cc; }
            set { SetField(ref _Cc, value); }
        }

        private string _EngineSizeLitres = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineSizeLitres")]
        public string EngineSizeLitres
        {
            get { return _EngineSizeLitres; }
            set { SetField(ref _EngineSizeLitres, value); }
        }

        private string _EngineNumber = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineNumber")]
        public string EngineNumber
        {
            get { return _EngineNumber; }
            set { SetField(ref _EngineNumber, value); }
        }

        private string _EngineCode = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "EngineCode")]
        public string EngineCode
        {
            get { return _EngineCode; }
            set { SetField(ref _EngineCode, value); }
        }

        private string _MassInService = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MassInService")]
        public string MassInService
        {
            get { return _MassInService; }
            set { SetField(ref _MassInService, value); }
        }

        private string _MaxNetPower = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MaxNetPower")]
        public string MaxNetPower
        {
            get { return _MaxNetPower; }
            set { SetField(ref _MaxNetPower, value); }
        }

        /// <summary>
        /// MassInService and MaxTechMass are likewise independent strings, so either may hold the
        /// placeholder while the other holds a figure.
        /// </summary>
        private string _MaxTechMass = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "MaxTechMass")]
        public string MaxTechMass
        {
            get { return _MaxTechMass; }
            set { SetField(ref _MaxTechMass, value); }
        }

        /// <summary>
        /// Both trailer limits default to the same placeholder, so an unfilled section shows it for
        /// braked and unbraked alike.
        /// </summary>
        private string _TrailerBraked = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "TrailerBraked")]
        public string TrailerBraked
        {
            get { return _TrailerBraked; }
            set { SetField(ref _TrailerBraked, value); }
        }

        private string _TrailerUnbraked = "Not Available";
        [Newtonsoft.Json.JsonProperty(PropertyName = "TrailerUnbraked")]
        public string TrailerUnbraked
        {
            get { return _TrailerUnbraked; }
            set { SetField(ref _TrailerUnbraked, value); }
        }
    }
}
