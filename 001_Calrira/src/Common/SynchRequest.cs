/*
 * Bodies of the sync call: Reassociate goes out with the tokens, and AlreadyAssociated comes back
 * with them.
 */
using System.Collections.Generic;

namespace Calrira.Common
{
    public class PurchasesSynchRequest
    {
        public bool Reassociate { get; set; }
        public List<string> PurchaseTokens { get; set; }
    }

    public class PurchasesSynchResponse
    {
        public bool AlreadyAssociated { get; set; }
        public List<string> PurchaseTokens { get; set; }
    }
}
