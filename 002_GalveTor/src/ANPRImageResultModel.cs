/*
 * Holds the result of an ANPR image request as bindable properties, each setter going through
 * SetField from BaseBindableObject. Only Message has a JSON name override, so it reads the
 * ServiceMessage key; the other properties use their own names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalveTor
{
    public class ANPRImageResultModel : BaseBindableObject
    {
        private string _BestLicencePlate = "";
        private bool _Success;
        private string _Message;
        private float _BestConfidence;
        /// <summary>
        /// Starts as an empty list rather than null, so callers can enumerate it before any plates
        /// are assigned; a list assigned later through the property may still be null.
        /// </summary>
        private List<string> _FoundLicencePlates = new List<string>();

        public bool Success
        {
            get { return _Success; }
            set { SetField(ref _Success, value); }
        }

        [JsonProperty(PropertyName = "ServiceMessage")]
        public string Message
        {
            get { return _Message; }
            set { SetField(ref _Message, value); }
        }

        public float BestConfidence
        {
            get { return _BestConfidence; }
            set { SetField(ref _BestConfidence, value); }
        }

        public string BestLicencePlate
        {
            get { return _BestLicencePlate; }
            set { SetField(ref _BestLicencePlate, value); }
        }

        public List<string> FoundLicencePlates
        {
            get { return _FoundLicencePlates; }
            set { SetField(ref _FoundLicencePlates, value); }
        }
    }
}
