using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrira
{
    // The billing client the app talks to (GoogleIapManager fills it).
    public interface ICalrira
    {
        Store CurrentStore { get; }
        Task<bool> Start();
        Task Resumed();
        Task<IList<Product>> PurchasableProducts(Func<Product, bool> filterPredicate = null);
        Task<bool> PurchaseProduct(string productId);
        Task PurchaseComplete(CalriraPurchase calriraPurchase);
        IList<CalriraPurchase> Purchases(Func<CalriraPurchase, bool> filterPredicate = null);
        Task<(IList<CalriraPurchase> Purchases, bool)> RestorePurchases(bool reassign = false);
        Task<IList<CalriraPurchase>> RefreshPurchases(IList<CalriraPurchase> purchases = null);
        Task<bool> Login(string userId, bool reassociate = false);
        bool IsAutoRenewSubscription(string productId);
        bool IsConsumable(string productId);
        bool IsNonConsumable(string productId);
    }

    // Hears the outcome of a purchase.
    public interface IPurchaseHandler
    {
        void PurchaseEventHandler(string sku, CalriraPurchase purchase, PurchaseStatus status, string message = null);
    }

    // Hears a purchase that was refunded or has expired.
    public interface IRevokedHandler
    {
        void RevokedEventHandler(CalriraPurchase purchase, string message = null);
    }

    // The app's analytics, as Calrira reports to it.
    public interface IAnalytics
    {
        void RegisterEvent(object source, string eventName, Dictionary<string, string> dictionary);
    }
}
