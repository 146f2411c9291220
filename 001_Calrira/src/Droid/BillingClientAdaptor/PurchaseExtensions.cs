/*
 * Helpers over Play Billing Purchase objects: one builds a multi-line debug text, and the other
 * picks the product id.
 */
using System.Collections.Generic;
using Android.BillingClient.Api;
using System.Linq;
using Newtonsoft.Json;
using System;

namespace Calrira.Droid.BillingClientAdaptor
{
    static class PurchaseExtensions
    {
        public static string ToDebugMessage(this Android.BillingClient.Api.Purchase purchase)
        {
            var summary = string.Empty;

            try
            {
                // Properties are looked up by name through reflection, and names that the binding
                // does not expose are skipped.
                var propNames = new List<string> {
                "OrderId",
                "OriginalJson",
                "IsAcknowledged",
                "IsAutoRenewing",
                "PackageName",
                "PurchaseState",
                "PurchaseToken",
                "Quantity",
                "Signature",
                "ObfuscatedAccountId",
                "ObfuscatedProfileId"
            };

                foreach (var p in propNames)
                {
                    var prop = purchase.GetType().GetProperty(p);
                    if (prop != null) summary += string.Format("{0}:{1}\n", p, purchase.GetType().GetProperty(p).GetValue(purchase));
                }

                // PurchaseTime is in milliseconds; FromUnixTimeMilliseconds gives a zero offset,
                // so the printed value is UTC.
                summary += string.Format("PurchaseTime: {0} UTC\n", DateTimeOffset.FromUnixTimeMilliseconds(purchase.PurchaseTime).DateTime);

                summary += string.Format("Skus[{0}]:\n", purchase.Skus.Count);
                foreach (var sku in purchase.Skus)
                {
                    summary += " " + sku + "\n";
                }
            }
            catch (Exception e)
            {
                // Any exception replaces the text built so far with just the error message, so the
                // method returns a string instead of throwing.
                summary = "PurchaseExtensions.ToDebugMessage() generated an exception: " + e.Message + " ";
            }


            return summary;
        }

        public static string ToProductId(this Android.BillingClient.Api.Purchase purchase)
        {
            // Takes the first sku only; First throws when the purchase lists none.
            return purchase.Skus.First();
        }
    }
}
