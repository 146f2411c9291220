/*
 * Represents one decoded purchase. It combines general fields with one of four type-specific
 * detail objects, the store it came from and the raw platform purchase. Verified and
 * PurchaseTokenExpired are worked out on each read from CalriraId, PurchaseToken and
 * PurchaseTokenExpireDateUtc, and are not stored.
 */
using System;
using System.Linq;
using Calrira.Common;

namespace Calrira
{
    public class CalriraPurchase
    {
        // Note - DO NOT rename anything!
        public string AppId { get; set; }
        public string CalriraId { get; set; }
        public string PlatformPurchaseId { get; set; }
        public ProductType Type { get; set; }
        public PurchaseState State { get; set; }
        public string ProductId { get; set; }
        public Environment Environment { get; set; }
        public DateTime LastTransactionDateUtc { get; set; }
        public bool Delivered { get; set; }
        /// <summary>
        /// True only when CalriraId lacks the "-UNSIGNED" suffix and PurchaseToken splits into
        /// exactly three dot-separated parts whose last part is non-empty. For example, "h.p." has
        /// an empty last part and gives false, and so does a null token.
        /// </summary>
        public bool Verified => !CalriraId.EndsWith("-UNSIGNED") && PurchaseToken?.Split('.') is {Length: 3} jwt && jwt.Last().Length > 0;

        public ConsumablePurchase ConsumablePurchase { get; set; }
        public NonConsumablePurchase NonConsumablePurchase { get; set; }
        public NonRenewSubscriptionPurchase NonRenewSubscriptionPurchase { get; set; }
        public AutoRenewSubscriptionPurchase AutoRenewSubscriptionPurchase { get; set; }

        public Store Store { get; set; }
        public object OriginalPlatformPurchase { get; set; }

        public string PurchaseToken { get; set; }
        /// <summary>
        /// A null expiry date counts as not expired; any other value is compared against the
        /// current UTC time at each read.
        /// </summary>
        public bool PurchaseTokenExpired => PurchaseTokenExpireDateUtc != null && PurchaseTokenExpireDateUtc < DateTime.UtcNow;
        public DateTime? PurchaseTokenExpireDateUtc { get; set; }

        public override string ToString()
        {
            return $"CalriraId={CalriraId}, ProductId={ProductId}, ProductType={Type}, Store={Store}, OriginalPlatformPurchase={OriginalPlatformPurchase}, PurchaseToken={PurchaseToken}";
        }
    }
}
