/*
 * Declares a task-based surface over the Android billing library's types. It covers opening and
 * closing the connection, querying purchases, purchase history and product details, acknowledging
 * and consuming a purchase, and launching the purchase flow. Outcomes of the purchase flow arrive
 * later through the OnPurchasesUpdated event rather than as a return value, so a caller has to
 * subscribe before it launches a purchase.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.BillingClient.Api;

namespace Calrira.Droid.BillingClientAdaptor
{
    // Calrira's view of the Play Billing client (BillingClientAdaptor fills it).
    internal interface IBillingClientAdaptor
    {
        delegate void OnPurchasesUpdatedHandler(BillingResult billingResult, IList<Purchase> purchases);

        event OnPurchasesUpdatedHandler OnPurchasesUpdated;

        Task<bool> StartConnection();
        void EndConnection();
        bool IsBillingAvailable();
        Task<IEnumerable<Purchase>> QueryPurchases(string skuType);
        Task<IEnumerable<PurchaseHistoryRecord>> QueryPurchaseHistory(string skuType);
        Task<BillingResponseCode> AcknowledgePurchase(string purchaseToken);
        Task<BillingResponseCode> ConsumePurchase(string purchaseToken);
        Task<IList<ProductDetails>> QueryProductDetailsAsync(string skuType, IList<string> productIds);
        Task<BillingResponseCode> LaunchBillingFlow(string productType, string productId);
    }
}
