/*
 * Holds a user's consent choices as nullable flags that Newtonsoft maps to short JSON keys, so
 * null stays distinct from an explicit false. Five flags start null; EmailReminders alone starts
 * true.
 */
using Newtonsoft.Json;

namespace GalveTor
{
    public class MarketingPreferences : BaseBindableObject
    {
        private bool? _GalveTorMarketingPref;
        private bool? _PartnerMarketingPref;
        private bool? _ThirdPartyMarketingPref;
        private bool? _LocationMarketingPref;
        private bool? _DiagnosticMarketingPref;
        /// <summary>
        /// Unlike the other five, this flag defaults to true, so an instance read from JSON without
        /// the email-reminders key keeps reminders on.
        /// </summary>
        private bool? _EmailReminders = true;

        /// <summary>
        /// The JSON keys are short names that differ from the property names; renaming a property
        /// leaves the wire format unchanged, but editing a key string changes it.
        /// </summary>
        [JsonProperty(PropertyName = "vs")]
        public bool? GalveTorMarketingPref
        {
            get { return _GalveTorMarketingPref; }
            set { SetField(ref _GalveTorMarketingPref, value); }
        }

        [JsonProperty(PropertyName = "part")]
        public bool? PartnerMarketingPref
        {
            get { return _PartnerMarketingPref; }
            set { SetField(ref _PartnerMarketingPref, value); }
        }

        [JsonProperty(PropertyName = "pass")]
        public bool? ThirdPartyMarketingPref
        {
            get { return _ThirdPartyMarketingPref; }
            set { SetField(ref _ThirdPartyMarketingPref, value); }
        }


        [JsonProperty(PropertyName = "loc")]
        public bool? LocationMarketingPref
        {
            get { return _LocationMarketingPref; }
            set { SetField(ref _LocationMarketingPref, value); }
        }

        [JsonProperty(PropertyName = "diag")]
        public bool? DiagnosticMarketingPref
        {
            get { return _DiagnosticMarketingPref; }
            set { SetField(ref _DiagnosticMarketingPref, value); }
        }

        /// <summary>
        /// This key contains a hyphen, which JSON allows but a C# identifier cannot, so it can be
        /// mapped only through this attribute.
        /// </summary>
        [JsonProperty(PropertyName = "email-reminders")]
        public bool? EmailReminders
        {
            get { return _EmailReminders; }
            set { SetField(ref _EmailReminders, value); }
        }
    }
}
