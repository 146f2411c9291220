/*
 * Plain data holders for Apple receipt verification, restore and delivered-purchase exchanges.
 * Requests carry a receipt or a token, and responses return purchase tokens.
 */
using System.Collections.Generic;

namespace Calrira.iOS
{
    class AppleVerifyRequest
    {
        public string Receipt { get; set; }
        public string OriginalTransactionId { get; set; }
    }

    class AppleVerifyResponse
    {
      public string PurchaseToken { get; set; }
    }

    class AppleRestoreRequest
    {
        public string Receipt { get; set; }
        public bool Reassign { get; set; }
    }


    /// <summary>
    /// A restore can return many tokens, plus a flag saying whether the purchases were already
    /// assigned.
    /// </summary>
    class AppleRestoreResponse
    {
        public IList<string> PurchaseTokens { get; set; }
        public bool AlreadyAssigned { get; set; }
    }


    class ApplePurchaseDeliveredRequest
    {
        public string PurchaseToken { get; set; }
    }

    class ApplePurchaseDeliveredResponse
    {
        public string PurchaseToken { get; set; }
    }
}
