/*
 * Describes one earlier vehicle check: its registration, when the server logged it, who ordered
 * it, which check tiers it covered, a restore code, provider latency, the app platform and the
 * translated check result. Every property maps to the JSON key of the same name, except the
 * result, which is read from "Translated". Newtonsoft.Json creates these objects while parsing a
 * VehicleCheckAutoRestoreResponse, and each one becomes an entry in that response's Data list.
 */
using Newtonsoft.Json;
using System;
using GalveTor.Base;

namespace GalveTor.Models.VDM.VehicleChecks
{
    public class VehicleCheckAutoRestoreMatch : BaseBindableObject
    {
        private string _Reg;
        private int _Index;
        /// <summary>
        /// ServerDate and ServerDateFormatted are each taken from JSON as sent. Nothing here
        /// derives one from the other, so the two can disagree.
        /// </summary>
        private DateTime _ServerDate;
        private string _ServerDateFormatted;
        private string _UserEmail;
        private string _OrderCode;
        private string _UserId;
        /// <summary>
        /// The four tier flags are independent. Nothing here forces exactly one of them to be true,
        /// so a single match can be basic and salvage at the same time.
        /// </summary>
        private bool _IsBasic;
        private bool _IsAdvanced;
        private bool _IsSalvage;
        private bool _IsDetailedVehicleSpec;
        private string _RestoreCode;
        /// <summary>
        /// Held as a long, in milliseconds.
        /// </summary>
        private long _ProviderLatencyMs;
        private string _AppPlatform;
        private string _AppPlatformIcon;
        private string _WebUrl;
        private VehicleCheckResponse _VehicleCheckResponse;

        /// <summary>
        /// The public parameterless constructor lets Newtonsoft.Json create an instance before it
        /// assigns each property from the JSON.
        /// </summary>
        public VehicleCheckAutoRestoreMatch() { }

        [JsonProperty(PropertyName = "Reg")]
        public string Reg
        {
            get { return _Reg; }
            set { SetField(ref _Reg, value); }
        }

        /// <summary>
        /// An Index key that is absent leaves the value at 0.
        /// </summary>
        [JsonProperty(PropertyName = "Index")]
        public int Index
        {
            get { return _Index; }
            set { SetField(ref _Index, value); }
        }

        /// <summary>
        /// A ServerDate key that is absent leaves the default DateTime.MinValue, which a caller
        /// cannot tell apart from a real date.
        /// </summary>
        [JsonProperty(PropertyName = "ServerDate")]
        public DateTime ServerDate
        {
            get { return _ServerDate; }
            set { SetField(ref _ServerDate, value); }
        }

        [JsonProperty(PropertyName = "ServerDateFormatted")]
        public string ServerDateFormatted
        {
            get { return _ServerDateFormatted; }
            set { SetField(ref _ServerDateFormatted, value); }
        }

        [JsonProperty(PropertyName = "UserEmail")]
        public string UserEmail
        {
            get { return _UserEmail; }
            set { SetField(ref _UserEmail, value); }
        }

        [JsonProperty(PropertyName = "OrderCode")]
        public string OrderCode
        {
            get { return _OrderCode; }
            set { SetField(ref _OrderCode, value); }
        }

        [JsonProperty(PropertyName = "UserId")]
        public string UserId
        {
            get { return _UserId; }
            set { SetField(ref _UserId, value); }
        }

        [JsonProperty(PropertyName = "IsBasic")]
        public bool IsBasic
        {
            get { return _IsBasic; }
            set { SetField(ref _IsBasic, value); }
        }

        [JsonProperty(PropertyName = "IsAdvanced")]
        public bool IsAdvanced
        {
            get { return _IsAdvanced; }
            set { SetField(ref _IsAdvanced, value); }
        }

        [JsonProperty(PropertyName = "IsSalvage")]
        public bool IsSalvage
        {
            get { return _IsSalvage; }
            set { SetField(ref _IsSalvage, value); }
        }

        [JsonProperty(PropertyName = "IsDetailedVehicleSpec")]
        public bool IsDetailedVehicleSpec
        {
            get { return _IsDetailedVehicleSpec; }
            set { SetField(ref _IsDetailedVehicleSpec, value); }
        }

        [JsonProperty(PropertyName = "RestoreCode")]
        public string RestoreCode
        {
            get { return _RestoreCode; }
            set { SetField(ref _RestoreCode, value); }
        }

        [JsonProperty(PropertyName = "ProviderLatencyMs")]
        public long ProviderLatencyMs
        {
            get { return _ProviderLatencyMs; }
            set { SetField(ref _ProviderLatencyMs, value); }
        }

        [JsonProperty(PropertyName = "AppPlatform")]
        public string AppPlatform {
            get { return _AppPlatform; }
            set { SetField(ref _AppPlatform, value); }
        }

        [JsonProperty(PropertyName = "AppPlatformIcon")]
        public string AppPlatformIcon {
            get { return _AppPlatformIcon; }
            set { SetField(ref _AppPlatformIcon, value); }
        }

        [JsonProperty(PropertyName = "WebUrl")]
        public string WebUrl {
            get { return _WebUrl; }
            set { SetField(ref _WebUrl, value); }
        }

        /// <summary>
        /// The JSON key "Translated" is fixed by this attribute. Renaming the property keeps
        /// parsing working, but changing the attribute breaks it.
        /// </summary>
        [JsonProperty(PropertyName = "Translated")]
        public VehicleCheckResponse VehicleCheckResponse {
            get { return _VehicleCheckResponse; }
            set { SetField(ref _VehicleCheckResponse, value); }
        }
    }
}
