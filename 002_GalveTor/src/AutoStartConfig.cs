/*
 * Holds server-supplied settings for an auto-start feature built from brand intents, read by
 * Newtonsoft with every JSON key named explicitly. Two flags decide what happens when no brand
 * intent matches, five text fields hold messages for the different outcomes, and AutoStartIntents
 * holds the AutoStartIntent entries themselves. Field initializers supply the values for any key
 * the payload leaves out.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalveTor
{
    public class AutoStartConfig : BaseBindableObject
    {
        private bool _IsEnabled;
        /// <summary>
        /// Defaults to true, and RunGenericsIfNoBrandIntentsFound defaults to false, so a payload
        /// that omits both keys leaves hiding on and the generic fallback off.
        /// </summary>
        private bool _HideIfNoBrandIntentsFound = true;
        private bool _RunGenericsIfNoBrandIntentsFound = false;
        /// <summary>
        /// The message strings start empty rather than null, so a payload that leaves them out
        /// still gives callers a non-null string.
        /// </summary>
        private string _TextBeforeBrandIntents = "";
        private string _TextBeforeTryingGenerics = "";
        private string _TextIfNoIntentsRun = "";
        private string _TextIfOnlyIntentsRun = "";
        private string _TextIfOnlyGenericsRun = "";
        private List<AutoStartIntent> _AutoStartIntents = new List<AutoStartIntent>();

        [JsonProperty(PropertyName = "IsEnabled")]
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { SetField(ref _IsEnabled, value); }
        }

        [JsonProperty(PropertyName = "HideIfNoBrandIntentsFound")]
        public bool HideIfNoBrandIntentsFound
        {
            get { return _HideIfNoBrandIntentsFound; }
            set { SetField(ref _HideIfNoBrandIntentsFound, value); }
        }

        [JsonProperty(PropertyName = "RunGenericsIfNoBrandIntentsFound")]
        public bool RunGenericsIfNoBrandIntentsFound
        {
            get { return _RunGenericsIfNoBrandIntentsFound; }
            set { SetField(ref _RunGenericsIfNoBrandIntentsFound, value); }
        }

        [JsonProperty(PropertyName = "TextBeforeBrandIntents")]
        public string TextBeforeBrandIntents
        {
            get { return _TextBeforeBrandIntents; }
            set { SetField(ref _TextBeforeBrandIntents, value); }
        }

        [JsonProperty(PropertyName = "TextBeforeTryingGenerics")]
        public string TextBeforeTryingGenerics
        {
            get { return _TextBeforeTryingGenerics; }
            set { SetField(ref _TextBeforeTryingGenerics, value); }
        }

        [JsonProperty(PropertyName = "TextIfNoIntentsRun")]
        public string TextIfNoIntentsRun
        {
            get { return _TextIfNoIntentsRun; }
            set { SetField(ref _TextIfNoIntentsRun, value); }
        }

        /// <summary>
        /// The property and its JSON key say BrandIntents, but the backing field is
        /// _TextIfOnlyIntentsRun; only the property and key are seen by serialization.
        /// </summary>
        [JsonProperty(PropertyName = "TextIfOnlyBrandIntentsRun")]
        public string TextIfOnlyBrandIntentsRun
        {
            get { return _TextIfOnlyIntentsRun; }
            set { SetField(ref _TextIfOnlyIntentsRun, value); }
        }

        [JsonProperty(PropertyName = "TextIfOnlyGenericsRun")]
        public string TextIfOnlyGenericsRun
        {
            get { return _TextIfOnlyGenericsRun; }
            set { SetField(ref _TextIfOnlyGenericsRun, value); }
        }

        /// <summary>
        /// Starts as an empty list, but this key has no null-handling override, so an explicit JSON
        /// null replaces it with null.
        /// </summary>
        [JsonProperty(PropertyName = "AutoStartIntents")]
        public List<AutoStartIntent> AutoStartIntents
        {
            get { return _AutoStartIntents; }
            set { SetField(ref _AutoStartIntents, value); }
        }
    }
}
