/*
 * Declares the shared in-app billing contract: reporting the store platform, checking, buying and
 * restoring premium, buying consumable vehicle checks, handling a raw platform purchase, and a
 * pass over outstanding purchases run at one of the two PurchaseManagerConsumeAndAcknowledgeStage
 * points.
 */
using System;
using System.Threading.Tasks;
using PubSub;
using Syncfusion.DataSource.Extensions;
using GalveTor.Base;
using System.Collections.Concurrent;
using Xamarin.Forms;

namespace GalveTor.Services {
    // These are the things the purchase managers must implement for the PageTemplate class to work
    public enum PurchaseManagerConsumeAndAcknowledgeStage { hasUserLoggedIn, isActualSearchCompleted };

    public interface IPurchaseManager {
        Task<string> GetAppStorePlatformAsString(bool isForInAppPurchaseTokenVerifyOrPushRelated);
        Task<bool> HasPurchasedPremium(bool forceAppStoreCheck = false);
        Task PurchaseNonConsumablePremium(string sku);
        Task<bool> RestorePremium(bool isPurchasing);
        Task PurchaseConsumableVehicleCheck(VehicleCheckTypeEnum vehicleCheckTypeEnum, string registration);
        /// <summary>
        /// Typed as object so this shared contract carries no platform billing type.
        /// </summary>
        Task HandlePurchaseAsync(Object platformPurchaseData, string logPrefix);
        Task ConsumeAndAcknowledgeAnyOutstandingPurchases(PurchaseManagerConsumeAndAcknowledgeStage consumeAndAcknowledgeStage,
            bool forceConsumptionForNonConsumableToo = false);
    }
}
