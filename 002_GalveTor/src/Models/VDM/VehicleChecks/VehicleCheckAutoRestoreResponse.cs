/*
 * Carries the server's reply to an auto-restore lookup. It holds the base response fields, an
 * email address and the matching earlier checks, each parsed into a VehicleCheckAutoRestoreMatch.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.VDM.VehicleChecks
{
    /// <summary>
    /// returns list of VRMs
    /// </summary>
    public class VehicleCheckAutoRestoreResponse : BaseServerResponse
    {
        private string _Email;
        /// <summary>
        /// Stays null when the "Data" key is absent, and is empty when there are no matches.
        /// </summary>
        private List<VehicleCheckAutoRestoreMatch> _Data;

        [JsonProperty(PropertyName = "Email")]
        public string Email
        {
            get { return _Email; }
            set { SetField(ref _Email, value); }
        }
        
        [JsonProperty(PropertyName = "Data")]
        public List<VehicleCheckAutoRestoreMatch> Data
        {
            get { return _Data; }
            set { SetField(ref _Data, value); }
        }
    }
}
