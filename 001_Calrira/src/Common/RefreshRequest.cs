/*
 * Bodies of the refresh call: BCSApiClient.RefreshPurchases sends tokens and reads the refreshed
 * ones back.
 */
using System.Collections.Generic;

namespace Calrira.Common
{
    internal class RefreshRequest
    {
        public IList<string> PurchaseTokens { get; set; }
    }

    internal class RefreshResponse
    {
        public IList<string> PurchaseTokens { get; set; }
    }
}
