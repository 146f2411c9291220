// Stand-in for the Google Play Store behind Play Billing: the seam the stand-in BillingClient asks.
// PlayStore.Current is the unpaid store: it lists every requested product with a price, holds no
// purchases and ends every purchase flow as cancelled by the user. Only code under tests/ may plug in
// another store (a subclass) by setting PlayStore.Current.
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Android.BillingClient.Api
{
    public class PlayStore
    {
        public static PlayStore Current { get; set; } = new PlayStore();

        // Purchases the user owns, each with its product type ("inapp" or "subs").
        protected readonly List<KeyValuePair<string, Purchase>> Owned = new List<KeyValuePair<string, Purchase>>();

        public virtual BillingResult StartConnection()
        {
            return new BillingResult(BillingResponseCode.Ok);
        }

        public virtual IList<ProductDetails> QueryProductDetails(IList<QueryProductDetailsParams.Product> products)
        {
            return products.Select(p => Details(p.ProductId, p.ProductType)).ToList();
        }

        // The store's listing of one product: one-time products have a single price, subscriptions one
        // yearly offer with one pricing phase.
        protected virtual ProductDetails Details(string productId, string productType)
        {
            var details = new ProductDetails { ProductId = productId, ProductType = productType, Title = productId, Description = productId };
            if (productType == BillingClient.SkuType.Subs)
            {
                var phase = new ProductDetails.PricingPhase { BillingPeriod = "P1Y", FormattedPrice = "£9.99", PriceAmountMicros = 9990000, PriceCurrencyCode = "GBP", RecurrenceMode = 1 };
                var offer = new ProductDetails.SubscriptionOfferDetails { BasePlanId = productId, OfferToken = productId + ":offer", PricingPhases = new ProductDetails.PricingPhases() };
                offer.PricingPhases.PricingPhaseList.Add(phase);
                details.SubscriptionOffers = new List<ProductDetails.SubscriptionOfferDetails> { offer };
            }
            else
            {
                details.OneTimeOffer = new ProductDetails.OneTimePurchaseOfferDetails { FormattedPrice = "£2.99" };
            }
            return details;
        }

        public virtual IList<Purchase> QueryPurchases(string productType)
        {
            lock (Owned)
            {
                return Owned.Where(o => o.Key == productType).Select(o => o.Value).ToList();
            }
        }

        public virtual IList<PurchaseHistoryRecord> QueryPurchaseHistory(string productType)
        {
            return QueryPurchases(productType).Select(p => new PurchaseHistoryRecord { OriginalJson = p.OriginalJson, Signature = p.Signature }).ToList();
        }

        // The outcome of the purchase screen: the unpaid store takes no payment, so the user cancels.
        public virtual (BillingResult Result, IList<Purchase> Purchases) Purchase(Activity activity, BillingFlowParams billingFlowParams)
        {
            return (new BillingResult(BillingResponseCode.UserCanceled, "No payment: the purchase was cancelled"), null);
        }

        public virtual BillingResult Acknowledge(string purchaseToken)
        {
            lock (Owned)
            {
                var owned = Owned.Select(o => o.Value).FirstOrDefault(p => p.PurchaseToken == purchaseToken);
                if (owned == null)
                {
                    return new BillingResult(BillingResponseCode.ItemNotOwned);
                }
                owned.IsAcknowledged = true;
                return new BillingResult(BillingResponseCode.Ok);
            }
        }

        public virtual BillingResult Consume(string purchaseToken)
        {
            lock (Owned)
            {
                var removed = Owned.RemoveAll(o => o.Value.PurchaseToken == purchaseToken);
                return new BillingResult(removed > 0 ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned);
            }
        }
    }
}
