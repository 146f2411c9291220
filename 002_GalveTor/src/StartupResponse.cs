/*
 * Models the server's startup payload, which Newtonsoft fills from the JSON key named explicitly
 * on each property. It gathers start-up gating, prices held as strings, feature switches with
 * matching disabled messages, a registration pattern, auth data, marketing preferences, promotion
 * fields, app URLs, a garage statistics level, auto-start settings and network thresholds. The
 * field initializers create MarketingPreferences, AutoStartConfig and NetworkThresholds, so a
 * payload that omits those keys still leaves them non-null.
 */
using Newtonsoft.Json;
using GalveTor.Base;
using GalveTor.Models.Entities;

namespace GalveTor
{
    public class StartupResponse : BaseServerResponse
    {
        /// <summary>
        /// Levels for GarageStatsLevel, numbered 0 to 3. They are static readonly rather than
        /// const, so they cannot be used as case labels in a switch and must be compared with if.
        /// </summary>
        public static readonly int GARAGE_STAT_LEVEL_OFF = 0;
        public static readonly int GARAGE_STAT_LEVEL_GARAGE_SIZE = 1;
        public static readonly int GARAGE_STAT_LEVEL_VRMS = 2;
        public static readonly int GARAGE_STAT_LEVEL_REMINDERS = 3;

        /// <summary>
        /// PricingPremium starts as an empty string, while the other price fields start null until
        /// the payload supplies them.
        /// </summary>
        private string _PricingPremium = "";
        private string _StartupMessage;
        private bool _PreventStart;
        private string _PreventStartMessage;
        /// <summary>
        /// Prices arrive as strings, so any arithmetic on them needs parsing by the caller.
        /// </summary>
        private string _PricingBasicVehicleCheck;
        private string _PricingAdvancedVehicleCheck;
        private string _PricingSalvageVehicleCheck;
        private string _PricingDetailedVehicleSpec;
        private string _VehicleUpdateThresholdSeconds;
        private bool _DisabledGarageRefresh;
        private string _DisabledGarageRefreshMessage;
        private bool _StolenShowInApp;
        private bool _StolenDisabled;
        private string _StolenDisabledMessage;
        private bool _SalvageShowInApp;
        /// <summary>
        /// The only nullable flag here: null means the key was absent or null in the payload, which
        /// is different from an explicit false.
        /// </summary>
        private bool? _SalvageDisabled;
        private string _SalvageDisabledMessage;
        private bool _DetailedVehicleSpecShowInApp;
        private bool _DetailedVehicleSpecDisabled;
        private string _DetailedVehicleSpecDisabledMessage;
        private string _VrmRegex;
        private AuthResponse _Auth;
        private MarketingPreferences _MarketingPreferences = new MarketingPreferences();
        private bool _ConfusedShowInApp = false;
        private bool _ConfusedSaShowInApp = false;
        private bool _PromoEnabled = false;
        private string _PromoCampaign;
        private string _PromoMessage;
        private string _PromoUrl;
        private bool _ConfusedPushQuotesEnabled;
        private AppUrls _appUrls;
        private bool _BmwShowInApp;
        /// <summary>
        /// Starts at GARAGE_STAT_LEVEL_OFF, so a payload without GarageStatsLevel leaves the level
        /// at 0.
        /// </summary>
        private int _GarageStatsLevel = GARAGE_STAT_LEVEL_OFF;
        private AutoStartConfig _AutoStartConfig = new AutoStartConfig();
        /// <summary>
        /// Null until the payload sets it, so a null check shows whether any reason was sent.
        /// </summary>
        private string _RevokePremiumIapReason = null;
        private NetworkThresholds _NetworkThresholds = new NetworkThresholds();
        private bool _GarageAutoBackupEnabled;

        [JsonProperty(PropertyName = "StartupMessage")]
        public string StartupMessage
        {
            get { return _StartupMessage; }
            set { SetField(ref _StartupMessage, value); }
        }

        /// <summary>
        /// A plain bool, so a missing key reads as false and start-up is not blocked.
        /// </summary>
        [JsonProperty(PropertyName = "PreventStart")]
        public bool PreventStart
        {
            get { return _PreventStart; }
            set { SetField(ref _PreventStart, value); }
        }

        [JsonProperty(PropertyName = "PreventStartMessage")]
        public string PreventStartMessage
        {
            get { return _PreventStartMessage; }
            set { SetField(ref _PreventStartMessage, value); }
        }

        [JsonProperty(PropertyName = "PricingPremium")]
        public string PricingPremium
        {
            get { return _PricingPremium; }
            set { SetField(ref _PricingPremium, value); }
        }

        [JsonProperty(PropertyName = "PricingBasicVehicleCheck")]
        public string PricingBasicVehicleCheck
        {
            get { return _PricingBasicVehicleCheck; }
            set { SetField(ref _PricingBasicVehicleCheck, value); }
        }

        [JsonProperty(PropertyName = "PricingAdvancedVehicleCheck")]
        public string PricingAdvancedVehicleCheck
        {
            get { return _PricingAdvancedVehicleCheck; }
            set { SetField(ref _PricingAdvancedVehicleCheck, value); }
        }

        [JsonProperty(PropertyName = "PricingSalvageVehicleCheck")]
        public string PricingSalvageVehicleCheck
        {
            get { return _PricingSalvageVehicleCheck; }
            set { SetField(ref _PricingSalvageVehicleCheck, value); }
        }

        [JsonProperty(PropertyName = "PricingDetailedVehicleSpec")]
        public string PricingDetailedVehicleSpec
        {
            get { return _PricingDetailedVehicleSpec; }
            set { SetField(ref _PricingDetailedVehicleSpec, value); }
        }

        /// <summary>
        /// Despite the name this is a string, so callers must parse it to a number and deal with an
        /// empty or non-numeric value themselves.
        /// </summary>
        [JsonProperty(PropertyName = "VehicleUpdateThresholdSeconds")]
        public string VehicleUpdateThresholdSeconds
        {
            get { return _VehicleUpdateThresholdSeconds; }
            set { SetField(ref _VehicleUpdateThresholdSeconds, value); }
        }

        /// <summary>
        /// Each feature switch below has its own message string; the message comes from a separate
        /// key and this class does not check it against the flag.
        /// </summary>
        [JsonProperty(PropertyName = "DisabledGarageRefresh")]
        public bool DisabledGarageRefresh
        {
            get { return _DisabledGarageRefresh; }
            set { SetField(ref _DisabledGarageRefresh, value); }
        }

        [JsonProperty(PropertyName = "DisabledGarageRefreshMessage")]
        public string DisabledGarageRefreshMessage
        {
            get { return _DisabledGarageRefreshMessage; }
            set { SetField(ref _DisabledGarageRefreshMessage, value); }
        }

        [JsonProperty(PropertyName = "StolenShowInApp")]
        public bool StolenShowInApp
        {
            get { return _StolenShowInApp; }
            set { SetField(ref _StolenShowInApp, value); }
        }

        [JsonProperty(PropertyName = "StolenDisabled")]
        public bool StolenDisabled
        {
            get { return _StolenDisabled; }
            set { SetField(ref _StolenDisabled, value); }
        }

        [JsonProperty(PropertyName = "StolenDisabledMessage")]
        public string StolenDisabledMessage
        {
            get { return _StolenDisabledMessage; }
            set { SetField(ref _StolenDisabledMessage, value); }
        }

        [JsonProperty(PropertyName = "SalvageShowInApp")]
        public bool SalvageShowInApp
        {
            get { return _SalvageShowInApp; }
            set { SetField(ref _SalvageShowInApp, value); }
        }

        /// <summary>
        /// Reads as null rather than false when the key is missing; a bare if on a bool? does not
        /// compile, so callers compare with == true or use GetValueOrDefault.
        /// </summary>
        [JsonProperty(PropertyName = "SalvageDisabled")]
        public bool? SalvageDisabled
        {
            get { return _SalvageDisabled; }
            set { SetField(ref _SalvageDisabled, value); }
        }

        [JsonProperty(PropertyName = "SalvageDisabledMessage")]
        public string SalvageDisabledMessage
        {
            get { return _SalvageDisabledMessage; }
            set { SetField(ref _SalvageDisabledMessage, value); }
        }

        [JsonProperty(PropertyName = "DetailedVehicleSpecShowInApp")]
        public bool DetailedVehicleSpecShowInApp
        {
            get { return _DetailedVehicleSpecShowInApp; }
            set { SetField(ref _DetailedVehicleSpecShowInApp, value); }
        }

        [JsonProperty(PropertyName = "DetailedVehicleSpecDisabled")]
        public bool DetailedVehicleSpecDisabled
        {
            get { return _DetailedVehicleSpecDisabled; }
            set { SetField(ref _DetailedVehicleSpecDisabled, value); }
        }

        [JsonProperty(PropertyName = "DetailedVehicleSpecDisabledMessage")]
        public string DetailedVehicleSpecDisabledMessage
        {
            get { return _DetailedVehicleSpecDisabledMessage; }
            set { SetField(ref _DetailedVehicleSpecDisabledMessage, value); }
        }

        /// <summary>
        /// Stored as raw pattern text; nothing here compiles or validates it.
        /// </summary>
        [JsonProperty(PropertyName = "VrmRegex")]
        public string VrmRegex
        {
            get { return _VrmRegex; }
            set { SetField(ref _VrmRegex, value); }
        }

        /// <summary>
        /// Null unless the payload includes an Auth object.
        /// </summary>
        [JsonProperty(PropertyName = "Auth")]
        public AuthResponse Auth
        {
            get { return _Auth; }
            set { SetField(ref _Auth, value); }
        }

        /// <summary>
        /// NullValueHandling.Ignore makes Newtonsoft skip an explicit JSON null when reading, so
        /// the default instance survives, and it leaves the key out when writing a null value.
        /// </summary>
        [JsonProperty(PropertyName = "MarketingPreferences", NullValueHandling = NullValueHandling.Ignore)]
        public MarketingPreferences MarketingPreferences
        {
            get { return _MarketingPreferences; }
            set { SetField(ref _MarketingPreferences, value); }
        }

        [JsonProperty(PropertyName = "ConfusedShowInApp")]
        public bool ConfusedShowInApp
        {
            get { return _ConfusedShowInApp; }
            set { SetField(ref _ConfusedShowInApp, value); }
        }

        [JsonProperty(PropertyName = "ConfusedSaShowInApp")]
        public bool ConfusedSaShowInApp
        {
            get { return _ConfusedSaShowInApp; }
            set { SetField(ref _ConfusedSaShowInApp, value); }
        }

        [JsonProperty(PropertyName = "PromoEnabled")]
        public bool PromoEnabled
        {
            get { return _PromoEnabled; }
            set { SetField(ref _PromoEnabled, value); }
        }

        [JsonProperty(PropertyName = "PromoCampaign")]
        public string PromoCampaign
        {
            get { return _PromoCampaign; }
            set { SetField(ref _PromoCampaign, value); }
        }

        [JsonProperty(PropertyName = "PromoMessage")]
        public string PromoMessage
        {
            get { return _PromoMessage; }
            set { SetField(ref _PromoMessage, value); }
        }

        [JsonProperty(PropertyName = "PromoUrl")]
        public string PromoUrl
        {
            get { return _PromoUrl; }
            set { SetField(ref _PromoUrl, value); }
        }


        /// <summary>
        /// The JSON key differs from the property name by one word; the payload must match the key
        /// string, not the property name.
        /// </summary>
        [JsonProperty(PropertyName = "ConfusedShoveQuotesEnabled")]
        public bool ConfusedPushQuotesEnabled
        {
            get { return _ConfusedPushQuotesEnabled; }
            set { SetField(ref _ConfusedPushQuotesEnabled, value); }
        }

        /// <summary>
        /// This key is lower camel case, unlike the others here, and the field starts null because
        /// it has no initializer.
        /// </summary>
        [JsonProperty(PropertyName = "appUrls")]
        public AppUrls AppUrls
        {
            get { return _appUrls; }
            set { SetField(ref _appUrls, value); }
        }

        [JsonProperty(PropertyName = "BmwShowInApp")]
        public bool BmwShowInApp
        {
            get { return _BmwShowInApp; }
            set { SetField(ref _BmwShowInApp, value); }
        }

        /// <summary>
        /// Expected to hold one of the GARAGE_STAT_LEVEL constants, but nothing here rejects other
        /// numbers.
        /// </summary>
        [JsonProperty(PropertyName = "GarageStatsLevel")]
        public int GarageStatsLevel
        {
            get { return _GarageStatsLevel; }
            set { SetField(ref _GarageStatsLevel, value); }
        }

        /// <summary>
        /// Starts with a default AutoStartConfig, but unlike MarketingPreferences this key has no
        /// null-handling override, so an explicit JSON null replaces it with null.
        /// </summary>
        [JsonProperty(PropertyName = "AutoStartConfig")]
        public AutoStartConfig AutoStartConfig
        {
            get { return _AutoStartConfig; }
            set { SetField(ref _AutoStartConfig, value); }
        }

        [JsonProperty(PropertyName = "RevokePremiumIapReason")]
        public string RevokePremiumIapReason
        {
            get { return _RevokePremiumIapReason; }
            set { SetField(ref _RevokePremiumIapReason, value); }
        }

        /// <summary>
        /// Works like AutoStartConfig: the default instance stays when the key is absent, and the
        /// value becomes null if the payload sends null.
        /// </summary>
        [JsonProperty(PropertyName = "NetworkThresholds")]
        public NetworkThresholds NetworkThresholds
        {
            get { return _NetworkThresholds; }
            set { SetField(ref _NetworkThresholds, value); }
        }

        /// <summary>
        /// Kept apart from UserSettingsModel.GarageAutoBackup; this class does not link the two.
        /// </summary>
        [JsonProperty(PropertyName = "GarageAutoBackupEnabled")]
        public bool GarageAutoBackupEnabled
        {
            get { return _GarageAutoBackupEnabled; }
            set { SetField(ref _GarageAutoBackupEnabled, value); }
        }
    }
}
