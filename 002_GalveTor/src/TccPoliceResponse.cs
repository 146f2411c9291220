/*
 * Wraps the police stolen-vehicle result in a server response, read from the Police JSON key.
 */
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor
{
    public class TccPoliceResponse : BaseServerResponse
    {
        private VehicleCheckStolenPolice _Police;

        [JsonProperty(PropertyName = "Police")]
        public VehicleCheckStolenPolice Police
        {
            get { return _Police; }
            set { SetField(ref _Police, value); }
        }
    }
}
