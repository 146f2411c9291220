/*
 * Wraps a server reply that carries one VehicleCheck; the field starts null and stays null until
 * JSON or a caller sets it.
 */
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor
{
    public class VehicleCheckResponse : BaseServerResponse
    {
        private VehicleCheck _VehicleCheck;

        public VehicleCheckResponse()
        {
        }
        [JsonProperty(PropertyName = "VehicleCheck")]
        public VehicleCheck VehicleCheck { get { return _VehicleCheck; } set { SetField(ref _VehicleCheck, value); } }
    }
}
