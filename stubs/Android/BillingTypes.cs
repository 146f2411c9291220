// Stand-in for Google Play Billing's data types (Xamarin binding shape, namespace Android.BillingClient.Api):
// Purchase, PurchaseHistoryRecord, ProductDetails with its offer and pricing types, SkuDetails, PurchaseState.
// Plain holders filled by the Play Store stand-in (BillingPlayStore.cs).
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
    public enum PurchaseState
    {
        UnspecifiedState = 0,
        Purchased = 1,
        Pending = 2
    }

    // Named only by a using alias in Calrira (GoogleIapManager.cs); nothing reads it.
    public enum AcknowledgementState
    {
    }

    public class Purchase
    {
        public string OrderId { get; set; }
        public string OriginalJson { get; set; }
        public string Signature { get; set; }
        public string PackageName { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState PurchaseState { get; set; }
        public long PurchaseTime { get; set; }
        public int Quantity { get; set; } = 1;
        public bool IsAcknowledged { get; set; }
        public bool IsAutoRenewing { get; set; }
        public IList<string> Products { get; set; } = new List<string>();
        public IList<string> Skus => Products;
    }

    public class PurchaseHistoryRecord
    {
        public string OriginalJson { get; set; }
        public string Signature { get; set; }
    }

    public class SkuDetails
    {
        public string Sku { get; set; }
        public string OriginalJson { get; set; }
        public string Title { get; set; }
        public string IntroductoryPrice { get; set; }
        public string Price { get; set; }
    }

    public class ProductDetails
    {
        public string ProductId { get; set; }
        public string ProductType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public OneTimePurchaseOfferDetails OneTimeOffer { get; set; }
        public IList<SubscriptionOfferDetails> SubscriptionOffers { get; set; }

        public OneTimePurchaseOfferDetails GetOneTimePurchaseOfferDetails() => OneTimeOffer;

        public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails() => SubscriptionOffers;

        /// <summary>
        /// Holds only the formatted price here, whereas the library's one-time offer also reports
        /// the price in micros and its currency code.
        /// </summary>
        public class OneTimePurchaseOfferDetails
        {
            public string FormattedPrice { get; set; }
        }

        public class SubscriptionOfferDetails
        {
            public string BasePlanId { get; set; }
            public string OfferId { get; set; }
            public IList<string> OfferTags { get; set; } = new List<string>();
            public string OfferToken { get; set; }
            public PricingPhases PricingPhases { get; set; }
        }

        public class PricingPhases
        {
            public IList<PricingPhase> PricingPhaseList { get; set; } = new List<PricingPhase>();
        }

        public class PricingPhase
        {
            public int BillingCycleCount { get; set; }
            public string BillingPeriod { get; set; }
            public string FormattedPrice { get; set; }
            public long PriceAmountMicros { get; set; }
            public string PriceCurrencyCode { get; set; }
            public int RecurrenceMode { get; set; }
        }
    }
}
