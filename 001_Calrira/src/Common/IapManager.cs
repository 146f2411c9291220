using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;

namespace Calrira.Common
{
    // Base Calrira IAP Manager in charge of the following;
    // 1. Initialise
    //    a. setup the in App Store (define the products)
    //    b. retrieve the available products, and currency prices from the App store
    //    c. get the current state of purchases
    // 2. Purchase products, and subscriptions
    // 3. Restore AppStore purchases
    public abstract class IapManager
    {
        protected const string REFUNDED_PURCHASE_MSG = "Refunded Purchase";
        protected const string SUB_EXPIRED_MSG = "Subscription Expired";

        // the universal app store accross android, windows, and apple app stores
        protected readonly Store store;

        // needed to encrypt/decrypt adwc purchase tokens
        protected readonly string calriraPurchasesPublicKey;

        // persists the purchases - abstracts out the storage device offline/primary
        private protected readonly IPurchaseCache purchaseCache;
        // decodes a Calrira Purchase token into a purchase
        private protected readonly IPurchaseConverter purchaseConverter;

        protected readonly ILogger logger;
        protected IPurchaseHandler purchaseHandler;
        protected IRevokedHandler revokedHandler;

        // package name of the app - required for storage location, and upload to Calrira
        protected readonly string packageName;

        // for storing local data on the device
        private protected readonly IKeyValStore keyValStore;

        protected readonly IAnalytics analytics;

        // for exchanging purchases with the Billingdon server (backend)
        private protected readonly BCSApiClient bcsClient;

        // the IAP product ids registered when the application was initialised
        public IList<string> NonConsumableProductIds { get; private set; }
        public IList<string> ConsumableProductIds { get; private set; }
        public IList<string> AutoRenewSubscriptionProductIds { get; private set; }
        public IList<string> NonRenewSubscriptionProductIds { get; private set; }

        protected bool NonConsumableProductIdsRegistered => NonConsumableProductIds.Count > 0;
        protected bool ConsumableProductIdsRegistered => ConsumableProductIds.Count > 0;
        protected bool AutoRenewSubscriptionProductIdsRegistered => AutoRenewSubscriptionProductIds.Count > 0;
        protected bool NonRenewSubscriptionProductIdsRegistered => NonRenewSubscriptionProductIds.Count > 0;

        // All Non Consumables and Consumables
        public IList<string> NonConsumableAndConsumableProductIds => NonConsumableProductIds.Union(ConsumableProductIds).ToList();
        // All Subscritions
        public IList<string> SubscriptionProductIds => AutoRenewSubscriptionProductIds.Union(NonRenewSubscriptionProductIds).ToList();
        // All type of products
        public IList<string> ProductIds => NonConsumableProductIds.Union(ConsumableProductIds).Union(AutoRenewSubscriptionProductIds).Union(NonRenewSubscriptionProductIds).ToList();

        //
        // Initialise the IAP Calrira subsystem
        //
        internal IapManager(Store store,
            string calriraPurchasesPublicKey,
            BCSApiClient bcsClient,
            IPurchaseHandler purchaseHandler,
            IRevokedHandler revokedHandler,
            string packageName,
            IKeyValStore keyValStore,
            string storagePath,
            IPurchaseConverter purchaseConverter,
            IPurchaseCache purchaseCache,
            IAnalytics analytics = null,
            IList<string> nonConsumables = null,
            IList<string> consumables = null,
            IList<string> autoRenewSubscriptions = null,
            IList<string> nonRenewSubscriptions = null,
            ILogger logger = null,
            string installId = null)
        {
            this.store = store;
            this.calriraPurchasesPublicKey = calriraPurchasesPublicKey;

            // the components, to decode, persist, and identify purchases.
            this.purchaseConverter = purchaseConverter;
            this.purchaseCache = purchaseCache;

            // setup the sets of product ids to use
            NonConsumableProductIds = new List<string>();
            ConsumableProductIds = new List<string>();
            AutoRenewSubscriptionProductIds = new List<string>();
            NonRenewSubscriptionProductIds = new List<string>();

            // callbacks to deliver a purchase, and cancel a purchase
            this.purchaseHandler = purchaseHandler;
            this.revokedHandler = revokedHandler;

            // needed by the in app store, for setting up the product id, and for Calrira posting reciepts
            this.packageName = packageName;

            // for storing defaults/prefs
            this.keyValStore = keyValStore;

            this.analytics = analytics;

            // client to make API calls to the Calrira server
            this.bcsClient = bcsClient;

            if (nonConsumables != null)
            {
                foreach (string productId in nonConsumables)
                {
                    NonConsumableProductIds.Add(productId);
                }
            }

            if (consumables != null)
            {
                foreach (var productId in consumables)
                {
                    ConsumableProductIds.Add(productId);
                }
            }

            if (autoRenewSubscriptions != null)
            {
                foreach (var productId in autoRenewSubscriptions)
                {
                    AutoRenewSubscriptionProductIds.Add(productId);
                }
            }

            if (nonRenewSubscriptions != null)
            {
                foreach (var productId in nonRenewSubscriptions)
                {
                    NonRenewSubscriptionProductIds.Add(productId);
                }
            }

            if (logger != null)
                this.logger = logger;

            this.logger = logger;

            if (installId == null)
            {
                UniqueInstallId = Guid.NewGuid().ToString();
            }
            else
            {
                UniqueInstallId = installId;
            }
        }

        //
        // Retrieve the ProductType based on the passed in product id
        //
        public bool IsAutoRenewSubscription(string productId)
        {
            return AutoRenewSubscriptionProductIds.Contains(productId);
        }

        public bool IsNonRenewSubscription(string productId)
        {
            return NonRenewSubscriptionProductIds.Contains(productId);
        }

        public bool IsSubscription(string productId)
        {
            return SubscriptionProductIds.Contains(productId);
        }

        public bool IsNonConsumable(string productId)
        {
            return NonConsumableProductIds.Contains(productId);
        }

        public bool IsConsumable(string productId)
        {
            return ConsumableProductIds.Contains(productId);
        }

        public bool IsNonConsumableOrConsumable(string productId)
        {
            return NonConsumableAndConsumableProductIds.Contains(productId);
        }

        protected ProductType ProductIdToProductType(string productId)
        {
            ProductType productType;
            if (IsConsumable(productId))
            {
                productType = ProductType.Consumable;
            }
            else if (IsNonConsumable(productId))
            {
                productType = ProductType.NonConsumable;
            }
            else if (IsAutoRenewSubscription(productId))
            {
                productType = ProductType.AutoRenewSubscription;
            }
            else if (IsNonRenewSubscription(productId))
            {
                productType = ProductType.AutoRenewSubscription;
            }
            else
            {
                throw new ICalriraException($"The product type was not found for {productId}", ICalriraError.InvalidProduct);
            }

            return productType;
        }

        //
        // Querying the state of purchases
        //
        //

        public abstract Store CurrentStore { get; }
        public abstract bool IsLoggedIn { get; }
        public abstract string UserId { get; }
        public abstract string InstallId { get; }
        public abstract void Dispose();
        public abstract Task<(IList<CalriraPurchase> Purchases, bool)> RestorePurchases(bool reassign = false);
        public abstract void AttachRevokedHandler(IRevokedHandler handler);
        public abstract void AttachPurchaseHandler(IPurchaseHandler handler);
        public abstract Task Resumed();

        // Refresh any expired auto renew subscriptions with the Calrira Backend
        public async Task<List<CalriraPurchase>> RefreshExpiredPurchases()
        {
            // download any expired tokens from the server
            logger?.LogInformation("Get the current set of expired tokens");

            List<CalriraPurchase> expiredPurchases = purchaseCache.Purchases(x => x.PurchaseTokenExpired || (x.Type == ProductType.NonConsumable && x.PurchaseTokenExpireDateUtc == null)).ToList();

            List<CalriraPurchase> refreshedPurchases = (await RefreshPurchases(expiredPurchases)).ToList();

            return refreshedPurchases;
        }

        public virtual async Task<IList<CalriraPurchase>> RefreshPurchases(IList<CalriraPurchase> preRefreshPurchases = null)
        {
            if (preRefreshPurchases.Count == 0)
            {
                logger?.LogInformation("Completed refresh - No Purchase Tokens to refresh");
                return new List<CalriraPurchase>();
            }
            logger?.LogInformation($"Refreshing tokens with the Calrira Server - count={preRefreshPurchases.Count}\n" + string.Join("\n", preRefreshPurchases.Select(p => p.CalriraId)));

            // ask calrira to decode the purchase tokens with the latest values from apple/google
            List<string> purchaseTokens = preRefreshPurchases.Select(x => x.PurchaseToken).ToList();

            var refreshedPurchaseTokens = await bcsClient.RefreshPurchases(purchaseTokens, LoggedInUserId);
            var preRefreshPurchaseLookup = preRefreshPurchases.ToDictionary(x => x.CalriraId);

            logger?.LogInformation($"refreshed tokens - count={refreshedPurchaseTokens.Count}\n");

            // extract purchases for these tokens
            var updatedPurchases = refreshedPurchaseTokens
                .Select(refreshedToken =>
                {
                    var updatedPurchase = purchaseConverter.DecodeCalriraPurchase(refreshedToken);

                    if (updatedPurchase != null && preRefreshPurchaseLookup.TryGetValue(updatedPurchase.CalriraId, out CalriraPurchase _))
                    {
                        purchaseCache.ReplacePurchase(preRefreshPurchaseLookup[updatedPurchase.CalriraId].PurchaseToken, updatedPurchase.PurchaseToken);
                        return updatedPurchase;
                    }

                    return null;
                })
                .Where(updatedPurchase => updatedPurchase != null).ToList();

            logger?.LogInformation($"updatedPurchases (decoded) - count={updatedPurchases.Count}\n");

            // fire events for purchase state updates
            ProcessPurchaseStateChanges(preRefreshPurchases, updatedPurchases);

            logger?.LogInformation($"Completed refresh - {updatedPurchases.Count()}");

            return updatedPurchases;
        }

        //
        // Login the current user - synchs the existing purchases to this user
        //
        // Purchases the user still holds, can be 'synced' to a new user (i.e. reassociated to the new user)
        // In this scenario, the user has bought the purchase on aws/google on one device, but is now logging in to a different account
        // which is linked to a different uniqueUserId.
        //
        // We maintain the same purchases between uniqueUserId's by regenerating the token, and recalculating the CalriraId for the new uniqueUserId
        //
        public async Task<bool> SyncPurchasesToUser(string userId, bool reassociate = false)
        {
            var preSyncPurchases = Purchases();
            var preSyncTokens = preSyncPurchases.Select(x => x.PurchaseToken).ToList();
            logger?.LogInformation($"sending {preSyncTokens.Count} purchases for synching");

            var response = await bcsClient.SyncPurchases(userId, preSyncTokens, reassociate);
            var updatedTokens = response.purchaseTokens;
            var alreadyAssociated = response.alreadyAssociated;

            logger?.LogInformation($"updating persisted purchases count={updatedTokens.Count}");

            purchaseCache.ReplaceAllPurchases(updatedTokens);
            var postSyncPurchases = purchaseCache.Purchases();

            ProcessPurchaseStateChanges(preSyncPurchases, postSyncPurchases);

            return alreadyAssociated;
        }

        private void ProcessPurchaseStateChanges(IList<CalriraPurchase> preUpdatedPurchases, IList<CalriraPurchase> updatedPurchases)
        {
            var preUpdatedPurchasesLookup = preUpdatedPurchases.ToDictionary(x => x.CalriraId);
            foreach (var updatedPurchase in updatedPurchases)
            {
                if (preUpdatedPurchasesLookup.TryGetValue(updatedPurchase.CalriraId, out CalriraPurchase preUpdatedPurchase))
                {
                    if (preUpdatedPurchase.State != updatedPurchase.State)
                    {
                        var message = updatedPurchase.State == PurchaseState.Refunded ? REFUNDED_PURCHASE_MSG :
                            (updatedPurchase.State == PurchaseState.Expired ? SUB_EXPIRED_MSG : "");
                        if (!string.IsNullOrEmpty(message))
                        {
                            this.revokedHandler.RevokedEventHandler(updatedPurchase, message);
                        }
                    }
                }
            }
        }

        // Get a list of purchases and their corresponding product ids
        public IList<CalriraPurchase> Purchases(Func<CalriraPurchase, bool> filterPredicate = null)
        {
            return purchaseCache.Purchases(filterPredicate);
        }

        //
        // Manage persisting the current logged in user, and install ids.
        //
        protected string LoggedInUserId
        {
            get
            {
                return keyValStore.TryGetValue<string>("x-user-id", out string userId) && !string.IsNullOrEmpty(userId) ? userId : null;
            }

            set
            {
                if (value == null || value == "")
                {
                    keyValStore.RemoveItem("x-user-id");
                }
                else
                {
                    keyValStore.Set("x-user-id", value);
                }
            }
        }

        protected void SetIfNotSetInstallId(string installId = null)
        {
            var isSet = keyValStore.TryGetValue<string>("x-install-id", out string __);

            if (!isSet)
            {
                if (installId != null)
                {
                    keyValStore.Set("x-install-id", installId);
                }
                else
                {
                    keyValStore.Set("x-install-id", Guid.NewGuid().ToString());
                }
            }
        }

        protected string UniqueInstallId
        {
            get => keyValStore.TryGetValue<string>("x-install-id", out string installId) ? installId : null;
            private set
            {
                var isSet = keyValStore.TryGetValue<string>("x-install-id", out string _);

                if (!isSet)
                {
                    keyValStore.Set("x-install-id", value);
                }
            }
        }

        public async Task<bool> LoginUser(string userId, bool reassociate = false)
        {
            if (string.IsNullOrEmpty(userId))
            {
                this.logger?.LogInformation("UserId must be provided");
                throw new ArgumentException("UserId must be provided", nameof(userId));
            }

            if (LoggedInUserId != userId || reassociate)
            {
                // so not worry about threading, only a single user is ever logged in at the same time.
                LoggedInUserId = userId;
                this.logger?.LogInformation($"Chnage in logged in user - synching purchases. reassociate={reassociate}");

                var alreadyAssociated = await SyncPurchasesToUser(userId, reassociate);
                return alreadyAssociated;
            }

            return false;
        }

        public void LogoutUser()
        {
            if (LoggedInUserId != null)
            {
                this.logger?.LogInformation($"Logging out: {LoggedInUserId}");

                LoggedInUserId = null;
                this.logger?.LogInformation("Removing any purchase");


                // so not worry about threading, only a single user is ever logged in at the same time.
                purchaseCache.ReplaceAllPurchases(new List<string>());
            }
        }

        // Check the requestedProductsIds match the list of available product ids
        // this is because if the requestedProducts to a user are different to those registered with the app store,
        // then the purchase will fail - this assert, ensures this is caught before selling a product to a user
        protected void AssertRegisteredProductsMatch(IEnumerable<string> requestedProductsIds)
        {
            var registeredProductIds = ProductIds;

            var requestedProductsIdList = requestedProductsIds.ToList();

            bool allRequestedInRegistered = requestedProductsIdList.All(registeredProductIds.Contains);
            if (!allRequestedInRegistered)
            {
                var mismatchProductIds = requestedProductsIdList.Except(registeredProductIds).ToList();

                var str = JsonConvert.SerializeObject(mismatchProductIds, Formatting.Indented);

                throw new ICalriraException($"Incorrectly Registered ProductIds: '{str}'.\nCheck App Store and AppleInAppPurchasingBuilder match.", ICalriraError.RegisteredProductMismatch);
            }
        }
    }
}
