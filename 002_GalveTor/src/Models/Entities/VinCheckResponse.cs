/*
 * Server response for a VIN check, recording whether the full VIN is held, whether it was verified
 * and how many attempts remain. Each setter goes through SetField, inherited from
 * BaseServerResponse, rather than assigning its field directly.
 */
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
    public class VinCheckResponse : BaseServerResponse
    {
        private bool _HasFullVin;
        private int _RemainingAttempts;
        private bool _VinVerified;

        public VinCheckResponse() : base()
        {
            
        }

        public bool HasFullVin
        {
            get { return _HasFullVin; }
            set { SetField(ref this._HasFullVin, value); }
        }

        public int RemainingAttempts
        {
            get { return _RemainingAttempts; }
            set { SetField(ref this._RemainingAttempts, value); }
        }

        public bool VinVerified
        {
            get { return _VinVerified; }
            set { SetField(ref this._VinVerified, value); }
        }

    }
}
