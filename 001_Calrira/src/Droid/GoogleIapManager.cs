/*
 * Connects the platform-neutral purchase manager to Google Play Billing through an adaptor: it
 * lists products, launches purchase flows, restores history through the Calrira server, and
 * acknowledges or consumes purchases once they are delivered. Purchase results arrive later
 * through the adaptor's purchase-update event, which the constructor hooks up; they are routed by
 * state either to HandlePurchasedTransaction or to the pending path, and then on to the purchase
 * handler. Start must run first because it opens the billing connection before fetching
 * unacknowledged purchases and refreshing expired ones; Resumed repeats the fetch and the refresh.
 * Local purchase state lives in the shared purchase cache: RestorePurchases replaces it wholesale
 * and PurchaseComplete updates it one token at a time. PurchasableProducts, PurchaseProduct,
 * Start, RestorePurchases and PurchaseComplete wrap unexpected exceptions in a CalriraException
 * carrying a method-specific error.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Calrira.Common;
using Calrira.Droid.BillingClientAdaptor;
using AcknowledgementState = Android.BillingClient.Api.AcknowledgementState;
using CalriraException = Calrira.ICalriraException;
using PurchaseState = Android.BillingClient.Api.PurchaseState;

namespace Calrira.Droid
{

    public sealed partial class GoogleIapManager : IapManager, ICalrira, IDisposable
    {
        /// <summary>
        /// When true, purchased non-consumables are consumed instead of acknowledged in
        /// PurchaseComplete, so the same product can be bought again; both NeedsAcknowledging and
        /// NeedsConsuming read this flag.
        /// </summary>
        private readonly bool consumeNonConsumableTestPurchases;

        /// <summary>
        /// Invoked on every read of CurrentActivity, so each read returns whatever activity the
        /// resolver yields at that moment rather than one captured at construction.
        /// </summary>
        private Func<Activity> activityResolver;
        private IBillingClientAdaptor billingClientAdaptor;

        public override Store CurrentStore => Store.GooglePlayStore;

        private enum PurchaseType
        {
            RESTORE_PURCHASE,
            NEW_INCOMPLETE_PURCHASE,
            EXISTING_PURCHASE
        }

        /// <summary>
        /// The as cast yields null when the base class's bcsClient is not a GoogleBCSApiClient.
        /// </summary>
        private GoogleBCSApiClient? googleBcsApiClient => bcsClient as GoogleBCSApiClient;

        #region GoogleClient

        /// <summary>
        /// Maps a registered product id to the billing library's product type: consumables and
        /// non-consumables share Inapp, and both subscription kinds share Subs. An id found in none
        /// of the registered lists gives null, which PurchaseProduct passes to LaunchBillingFlow
        /// unchanged.
        /// </summary>
        private string? ProductIdToSkuType(string productId)
        {
            string? skuType = null;

            if (IsNonConsumableOrConsumable(productId))
            {
                skuType = BillingClient.SkuType.Inapp;
            }
            else if (IsSubscription(productId))
            {
                skuType = BillingClient.SkuType.Subs;
            }

            return skuType;
        }

        public Activity CurrentActivity => activityResolver();

        public override bool IsLoggedIn => LoggedInUserId != null;

        public override string? UserId => LoggedInUserId;
        public override string InstallId => UniqueInstallId;

        /// <summary>
        /// Takes the billing adaptor, the Google server client and the store settings, and forwards
        /// most of them to the base manager.
        /// </summary>
        internal GoogleIapManager(
            IBillingClientAdaptor billingClient,
            string serverBaseUrl,
            Func<Activity> activityResolver,
            string calriraPurchasesPublicKey,
            IPurchaseHandler? purchaseHandler,
            IRevokedHandler? revokedHandler,
            string packageName,
            IKeyValStore keyValStore,
            bool consumeNonConsumableTestPurchases,
            string mobilePlatformVersion,
            string uniqueInstallId,
            string mobileAppVersion,
            IAnalytics? analytics,
            string? storagePath,
            IHttpClient? httpClient,
            GoogleBCSApiClient googleBCSApiClient,
            PurchaseConverter purchaseConverter,
            IPurchaseCache? purchaseCache,
            IList<string>? nonConsumables = null,
            IList<string>? consumables = null,
            IList<string>? autoRenewSubscriptions = null,
            IList<string>? nonRenewSubscriptions = null,
            ILogger? logger = null
        ) : base(Store.GooglePlayStore, calriraPurchasesPublicKey, googleBCSApiClient, purchaseHandler,
            revokedHandler, packageName,
            keyValStore, storagePath, purchaseConverter, purchaseCache,
            analytics, nonConsumables, consumables, autoRenewSubscriptions, nonRenewSubscriptions, logger)
        {
            this.activityResolver = activityResolver;
            billingClientAdaptor = billingClient;
            this.consumeNonConsumableTestPurchases = consumeNonConsumableTestPurchases;
            // This subscription routes every completed, pending, cancelled or failed billing flow
            // into OnPurchasesUpdated. Without it, PurchaseProduct could launch a flow but nothing
            // here would process the outcome.
            billingClientAdaptor.OnPurchasesUpdated += OnPurchasesUpdated;
        }

        /// <summary>
        /// Returns store details for registered products. Each billing type is queried only when at
        /// least one of its product ids is registered; each result is converted to a generic
        /// Product with its type, and then the optional filter is applied. For example, with only
        /// consumables registered, one Inapp query runs and the Subs query is skipped.
        /// </summary>
        public async Task<IList<Product>?> PurchasableProducts(Func<Product, bool>? filterPredicate = null)
        {
            try
            {
                logger?.LogInformation("Google: PurchasableProducts()");

                var productDetails = new List<ProductDetails>();
                if (NonConsumableProductIdsRegistered || ConsumableProductIdsRegistered)
                {
                    logger?.LogInformation("Querying Consumable and Non-Consumable details");
                    IList<ProductDetails> inAppSkuDetails =
                        await billingClientAdaptor.QueryProductDetailsAsync(BillingClient.SkuType.Inapp,
                            NonConsumableAndConsumableProductIds);
                    productDetails.AddRange(inAppSkuDetails);
                }
                else
                {
                    logger?.LogInformation(
                        "Skipping SkuType.Inapp purchases as there's no product ids registered");
                }

                if (AutoRenewSubscriptionProductIdsRegistered || NonRenewSubscriptionProductIdsRegistered)
                {
                    logger?.LogInformation("Querying Subs details");
                    IList<ProductDetails> subSkuDetails = await billingClientAdaptor.QueryProductDetailsAsync(BillingClient.SkuType.Subs, SubscriptionProductIds);
                    productDetails.AddRange(subSkuDetails);
                }
                else
                {
                    logger?.LogInformation(
                        "Skipping SkuType.Subs purchases as there's no product ids registered");
                }

                var products = new List<Product>();
                foreach (var productDetail in productDetails)
                {
                    logger?.LogInformation("Found Product Details: " + productDetail.ProductId);
                    // ProductIdToProductType classifies by the id the store returned, so each
                    // detail is typed according to the local registration lists.
                    products.Add(productDetail.ToGenericProduct(ProductIdToProductType(productDetail.ProductId)));
                }

                if (filterPredicate != null)
                {
                    logger?.LogInformation("Filtering Products as per callers request");
                    // The filter runs after conversion over the full list; a null predicate
                    // returns every product found.
                    products = products.Where(x => filterPredicate(x)).ToList();
                }

                logger?.LogInformation($"Returning {products.Count} purchasable products");

                return products;
            }
            catch (Exception e) when (e.GetType() != typeof(CalriraException))
            {
                logger?.LogInformation(e.DumpException() ?? "");
                throw new CalriraException(Constants.PURCHASEABLE_PRODUCTS_GENERAL_ERROR,
                    ICalriraError.Error,
                    e);
            }
        }
        #region Purchase

        /// <summary>
        /// Consumes every purchase the Inapp query returns, consumables included, so each can be
        /// bought again. The consume calls run one after another, each awaited before the next.
        /// </summary>
        private async Task AllowNonConsumableToBeRepurchasedForTesting()
        {
            logger?.LogInformation("On Android and in TEST so consume purchase for testing");
            var nonConsumablePurchases = await billingClientAdaptor.QueryPurchases(BillingClient.SkuType.Inapp);
            foreach (var purchase in nonConsumablePurchases)
            {
                await billingClientAdaptor.ConsumePurchase(purchase.PurchaseToken);
            }
        }

        /// <summary>
        /// Only starts the Google purchase UI; the outcome of the purchase itself comes later
        /// through OnPurchasesUpdated. Returns true when LaunchBillingFlow reports Ok and false for
        /// any other response code, recording an analytics event either way.
        /// </summary>
        public async Task<bool> PurchaseProduct(string productId)
        {
            try
            {
                logger?.LogInformation("Initiating Google Purchase: productId=" + productId);

                logger?.LogInformation("Initiating purchase via BillingLibrary");
                var skuType = ProductIdToSkuType(productId);

                var billingResponseCode = await billingClientAdaptor.LaunchBillingFlow(skuType, productId);
                var initiated = await Task.FromResult(billingResponseCode == BillingResponseCode.Ok);
                if (initiated)
                {
                    analytics?.RegisterEvent(this,
                        "Ralvodor Purchase",
                        new Dictionary<string, string>
                            { { "Request", "Initiated OK" } }
                    );
                }
                else
                {
                    analytics?.RegisterEvent(this,
                        "Ralvodor Purchase",
                        new Dictionary<string, string>
                            { { "Request", "Initiated FAIL" } }
                    );
                }

                return initiated;
            }
            catch (Exception e) when (e.GetType() != typeof(CalriraException))
            {
                logger?.LogInformation("Exception:" + e.DumpException());
                throw new CalriraException(Constants.PURCHASE_PRODUCT_GENERAL_ERROR,
                    ICalriraError.Error,
                    e);
            }
        }

        /// <summary>
        /// Reports a pending purchase to the handler as deferred, with no Calrira purchase
        /// attached, using the product id taken from the store purchase.
        /// </summary>
        private void HandlePendingTransactions(global::Android.BillingClient.Api.Purchase purchase)
        {
            var pendingProductId = purchase.ToProductId();
            purchaseHandler.PurchaseEventHandler(pendingProductId, null,
                PurchaseStatus.PurchaseDeferred);
        }

        /// <summary>
        /// Routes a store purchase by its state: Purchased goes to HandlePurchasedTransaction and
        /// Pending is reported as deferred. Any other state is ignored without logging.
        /// </summary>
        private async Task ProcessPurchase(global::Android.BillingClient.Api.Purchase purchase)
        {
            if (purchase.PurchaseState == global::Android.BillingClient.Api.PurchaseState.Purchased)
            {
                await HandlePurchasedTransaction(purchase);
                // The transaction has been completed. The app should deliver the content to the user if it has not already.
            }
            else if (purchase.PurchaseState == global::Android.BillingClient.Api.PurchaseState.Pending)
            {
                HandlePendingTransactions(purchase);
            }
        }

        #endregion

        /// <summary>
        /// Builds a local, unsigned purchase from the store's JSON alone. A new GUID is made on
        /// each call, so two calls for the same store purchase give different CalriraIds. The
        /// store's token goes only into OriginalPlatformPurchase.
        /// </summary>
        private CalriraPurchase CreateFallbackPurchase(global::Android.BillingClient.Api.Purchase purchase)
        {
            // Field values below come from the store's original JSON rather than from the Purchase
            // object's own properties.
            var originalJson = OriginalJson.CreateFromJson(purchase.OriginalJson);
            // PurchaseToken starts null and is filled in only after all the other fields are set,
            // because the unsigned token is generated from the finished purchase.
            var fallbackProduct = new CalriraPurchase
            {
                CalriraId = Guid.NewGuid().ToString(),
                Store = Store.GooglePlayStore,
                State = Calrira.PurchaseState.Purchased,
                AppId = packageName,
                Delivered = false,
                ProductId = originalJson.productId,
                PurchaseToken = null,
                OriginalPlatformPurchase = new CalriraGooglePurchase
                {
                    AcknowledgementState = originalJson.acknowledged
                        ? AcknowledgementState.Acknowledged
                        : AcknowledgementState.YetToBeAcknowledged,
                    ConsumptionState = ConsumptionState.YetToBeConsumed,
                    PurchaseState = PurchaseState.Purchased,
                    OrderId = originalJson.orderId,
                    PurchaseTimeUtc = originalJson.purchaseTimeUtc,
                    PurchaseToken = originalJson.purchaseToken,
                    Quantity = originalJson.quantity,
                    VoidedSource = null,
                    VoidedReason = null
                }
            };

            // The checks run in this order and stop at the first match. An id in none of the lists
            // leaves Type at its default, with no type-specific purchase attached.
            if (IsConsumable(originalJson.productId))
            {
                fallbackProduct.Type = ProductType.Consumable;
                fallbackProduct.ConsumablePurchase = new ConsumablePurchase
                {
                    PurchaseDateUtc = originalJson.purchaseTimeUtc
                };
            }
            else if (IsNonConsumable(originalJson.productId))
            {
                fallbackProduct.Type = ProductType.NonConsumable;
                fallbackProduct.NonConsumablePurchase = new NonConsumablePurchase
                {
                    PurchaseDateUtc = originalJson.purchaseTimeUtc
                };
            }
            else if (IsNonRenewSubscription(originalJson.productId))
            {
                fallbackProduct.Type = ProductType.NonRenewSubscription;
                fallbackProduct.NonRenewSubscriptionPurchase = new NonRenewSubscriptionPurchase
                {
                    // Google and RalvoDor somehow manages expiry date differently, Google can tell the expiry date but RalvoDor can't
                    // SO we're just hacking here as the fallback purchase doesn't really matter - it's going to be recomputed
                    ExpiryDate = DateTime.UtcNow
                };
            }
            else if (IsAutoRenewSubscription(originalJson.productId))
            {
                fallbackProduct.Type = ProductType.AutoRenewSubscription;
                fallbackProduct.AutoRenewSubscriptionPurchase = new AutoRenewSubscriptionPurchase
                {
                    // Google and RalvoDor somehow manages expiry date differently, Google can tell the expiry date but RalvoDor can't
                    // SO we're just hacking here as the fallback purchase doesn't really matter - it's going to be recomputed
                    ExpiryDate = DateTime.UtcNow
                };
            }

            // Generated last, after the type-specific purchase is attached, so the token is made
            // from the fully populated object.
            var fallbackToken = purchaseConverter.GenerateUnsignedPurchaseToken(packageName, fallbackProduct);
            fallbackProduct.PurchaseToken = fallbackToken;
            return fallbackProduct;
        }

        /// <summary>
        /// Handler for the adaptor's purchase-update event. Because it is async void, the event
        /// source cannot await it; purchases in one Ok batch are processed in sequence, but the
        /// raiser does not wait for them. ItemAlreadyOwned and UserCanceled are reported to the
        /// handler with an empty product id, ItemUnavailable and ItemNotOwned are only logged, and
        /// any other code is reported as failed with a retry message.
        /// </summary>
        private async void OnPurchasesUpdated(BillingResult billingResult,
            IList<global::Android.BillingClient.Api.Purchase>? purchases)
        {
            logger?.LogInformation(
                $"OnPurchasesUpdated: billingResult.ResponseCode={billingResult.ResponseCode}, purchasesCount={purchases?.Count}");

            switch (billingResult.ResponseCode)
            {
                case BillingResponseCode.Ok:
                    // An Ok result with a null list completes without notifying the handler.
                    if (purchases != null)
                    {
                        foreach (global::Android.BillingClient.Api.Purchase purchase in purchases)
                        {
                            await ProcessPurchase(purchase);
                        }
                    }

                    break;

                case BillingResponseCode.ItemAlreadyOwned:
                    // The product id is empty because this update names no purchase; the message
                    // points the caller toward restoring.
                    purchaseHandler?.PurchaseEventHandler(string.Empty, null, PurchaseStatus.PurchaseAlreadyExists,
                        "Restore Purchase");
                    break;

                case BillingResponseCode.ItemUnavailable:
                    logger?.LogError("ItemUnavailable - N/A");
                    break;

                case BillingResponseCode.ItemNotOwned:
                    logger?.LogError("ItemNotOwned - N/A");
                    break;

                case BillingResponseCode.UserCanceled:
                    logger?.LogInformation(
                        $"User cancelled so no need to show the user anything else, just silently complete flow? - {purchases}");
                    purchaseHandler?.PurchaseEventHandler(string.Empty, null, PurchaseStatus.PurchaseCancelled);
                    break;

                // Covers every code not matched above, such as ServiceUnavailable,
                // BillingUnavailable or DeveloperError, and gives all of them the same retry text.
                default:
                {
                    var output =
                        "Retry after the following options:\n" +
                        "1) Check your internet connection.\n" +
                        "2) Re-sign into your Google Play account.\n" +
                        "3) Check Payment method.\n" +
                        "4) Restart the app.";
                    logger?.LogInformation($"Purchase Failed - {billingResult.ResponseCode}");
                    purchaseHandler?.PurchaseEventHandler(string.Empty, null, PurchaseStatus.PurchaseFailed, output);
                    break;
                }
            }
        }

        /// <summary>
        /// Picks up purchases the store still reports as unacknowledged, Inapp first and then Subs,
        /// and runs each through ProcessPurchase, so purchases left unacknowledged earlier are
        /// handled again. Any exception stops the remaining work and is reported only as an
        /// analytics event, so Start and Resumed carry on to their refresh step.
        /// </summary>
        private async Task FetchPurchases()
        {
            try
            {
                var nonConsumables = await billingClientAdaptor.QueryPurchases(BillingClient.SkuType.Inapp);
                // Where is deferred, so the count log and the loop each enumerate the filter.
                // Purchases already acknowledged are skipped.
                var incompleteNonConsumables = nonConsumables.Where(p => p.IsAcknowledged == false);
                logger?.LogDebug($"incompleteNonConsumables: count={incompleteNonConsumables.Count()}");
                foreach (var purchase in incompleteNonConsumables)
                {
                    var productId = purchase.Products.FirstOrDefault();
                    await ProcessPurchase(purchase);
                }

                var activeSubscriptions = await billingClientAdaptor.QueryPurchases(BillingClient.SkuType.Subs);
                var incompleteActiveSubscriptions = activeSubscriptions.Where(p => p.IsAcknowledged == false);
                logger?.LogDebug($"incompleteActiveSubscriptions: count={incompleteActiveSubscriptions.Count()}");
                foreach (var purchase in incompleteActiveSubscriptions)
                {
                    var productId = purchase.Products.FirstOrDefault();
                    await ProcessPurchase(purchase);
                }
            }
            catch (Exception e)
            {
                analytics?.RegisterEvent(this,
                    nameof(FetchPurchases),
                    new Dictionary<string, string>
                        { { "Exception", $"{e.GetType()}:{e.Message}" } }
                );
            }
        }

        /// <summary>
        /// Finishes verified purchases that the cache still marks as undelivered by passing each to
        /// PurchaseComplete. A failure on one is logged and the loop moves on, leaving that
        /// purchase undelivered for a later attempt. Unverified purchases are never picked here.
        /// </summary>
        private async Task CompleteAnyOutstandingDeliveries()
        {
            var purchases = Purchases();
            var outstandingDeliveries = purchases.Where(x => x.Delivered == false && x.Verified);
            foreach (var outstandingPurchase in outstandingDeliveries)
            {
                try
                {
                    await PurchaseComplete(outstandingPurchase);
                }
                catch (Exception e)
                {
                    logger?.LogError(
                        $"Found undelivered purchases that need completing but failed to finish - retry next boot cycle: {outstandingPurchase}, {e.DumpException()}");
                }
            }
        }

        /// <summary>
        /// Must be called before purchasing, because the billing connection is opened here. The
        /// order is: connect, de-duplicate the cache, handle unacknowledged store purchases, then
        /// refresh expired purchases. Returns true on success; instead of returning false, it
        /// throws a CalriraException with the start error constant.
        /// </summary>
        public async Task<bool> Start()
        {
            try
            {
                logger?.LogInformation("Starting Google Billing");

                await billingClientAdaptor.StartConnection();

                // Remove purchases that were in old bugged version
                purchaseCache.CheckAndRemoveDuplicates_BugFix();

                // FetchPurchases catches its own exceptions, so a failure there neither skips the
                // refresh below nor makes Start throw.
                await FetchPurchases();

                await RefreshExpiredPurchases();

                return true;
            }

            catch (Exception e) when (e.GetType() != typeof(CalriraException))
            {
                logger?.LogInformation(e.DumpException() ?? "");
                throw new CalriraException(Constants.START_GENERAL_ERROR,
                    ICalriraError.Error,
                    e);
            }
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Set after the first call, so the billing connection is ended at most once, whether from
        /// Dispose or from the finalizer.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Ends the billing connection on both the explicit path and the finalizer path; the
        /// disposing branch holds no managed cleanup. Later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                billingClientAdaptor.EndConnection();
                disposedValue = true;
            }
        }

        ~GoogleIapManager()
        {
            Dispose(disposing: false);
        }

        public override void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Stops the finalizer from running Dispose(false) after the connection has already
            // been ended here.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Restorations

        /// <summary>
        /// Rebuilds the local purchase list from the store's purchase history. History records for
        /// each registered billing type are sent to the Calrira server as Base64 JSON plus
        /// signature; the tokens the server returns go to the cache, and the cache is then decoded
        /// for the caller. If there is no history, the server is not called and the existing cache
        /// contents are returned.
        /// </summary>
        public override async Task<(IList<CalriraPurchase> Purchases, bool)> RestorePurchases(bool reassign = false)
        {
            const bool alreadyAssigned = false;

            try
            {
                logger?.LogInformation("Restoring all purchased products");

                var purchaseHistory = new List<PurchaseHistoryRecord>();
                if (NonConsumableProductIdsRegistered || ConsumableProductIdsRegistered)
                {
                    logger?.LogInformation("Querying Inapp purchases");
                    IEnumerable<PurchaseHistoryRecord> purchaseHistoryInApp =
                        await billingClientAdaptor.QueryPurchaseHistory(BillingClient.SkuType.Inapp);
                    purchaseHistory.AddRange(purchaseHistoryInApp);
                }
                else
                {
                    logger?.LogInformation(
                        "Skipping SkuType.Inapp purchases as there's no product ids registered");
                }

                if (AutoRenewSubscriptionProductIdsRegistered || NonRenewSubscriptionProductIdsRegistered)
                {
                    logger?.LogInformation("Querying Sub purchases");
                    IEnumerable<PurchaseHistoryRecord> purchaseHistorySubs =
                        await billingClientAdaptor.QueryPurchaseHistory(BillingClient.SkuType.Subs);
                    purchaseHistory.AddRange(purchaseHistorySubs);
                }
                else
                {
                    logger?.LogInformation(
                        "Skipping SkuType.Subs purchases as there's no product ids registered");
                }

                logger?.LogInformation("Extract just the signedPurchases");

                // Each record's original JSON is UTF-8 encoded and then Base64 encoded; for
                // example, the two characters {} become e30=. The signature is passed on as given.
                var googleSignedPurchases = purchaseHistory.Select(x => new GoogleSignedPurchase
                {
                    OriginalJson = Convert.ToBase64String(Encoding.UTF8.GetBytes(x.OriginalJson)),
                    Signature = x.Signature
                }).ToList();

                if (googleSignedPurchases.Count() > 0)
                {
                    logger?.LogInformation($"Getting owned products from Calrira server using:");
                    for (var i = 0; i < googleSignedPurchases.Count(); i++)
                    {
                        // Decodes the Base64 back only so the log shows the original JSON next to
                        // its signature.
                        logger?.LogInformation(
                            $"Purchase {i}: OriginalJsonB64={System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(googleSignedPurchases[i].OriginalJson))}, Signature={googleSignedPurchases[i].Signature}");
                    }

                    (IList<string> serverPurchaseTokens, bool alreadyAssigned) serverPurchaseTokensResult =
                        await googleBcsApiClient!.CalriraRestore(googleSignedPurchases, null, false);

                    // Hands the server's whole token list to the cache as a replacement set rather
                    // than adding to the existing entries.
                    purchaseCache.ReplaceAllPurchases(serverPurchaseTokensResult.serverPurchaseTokens);
                }
                else
                {
                    logger?.LogInformation("No signed purchases to restore.");
                }

                logger?.LogInformation(
                    "Getting decoded purchases for caller from newly updated Calrira cache.");
                // Purchases() reads back from the cache, which the server's tokens have just
                // updated when a restore call was made.
                var purchases = Purchases();

                return (purchases: purchases, alreadyAssigned);
            }
            catch (Exception e) when (e.GetType() != typeof(CalriraException))
            {
                logger?.LogInformation("Exception: " + e.DumpException());
                throw new CalriraException(Constants.RESTORE_PURCHASES_GENERAL_ERROR,
                    ICalriraError.Error,
                    e);
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Replaces any handler attached earlier; passing null detaches it. AttachPurchaseHandler
        /// below works the same way for purchase events.
        /// </summary>
        public override void AttachRevokedHandler(IRevokedHandler? handler)
        {
            revokedHandler = handler;
        }

        public override void AttachPurchaseHandler(IPurchaseHandler? handler)
        {
            purchaseHandler = handler;
        }

        #endregion

        #region Purchase Completion

        /// <summary>
        /// Decides whether PurchaseComplete consumes: purchased consumables always, and purchased
        /// non-consumables only when test consumption is on. Every other state or type gives false.
        /// PurchaseComplete consults this only after NeedsAcknowledging returns false.
        /// </summary>
        private bool NeedsConsuming(CalriraPurchase calriraPurchase)
        {
            logger?.LogInformation(
                $"NeedsConsuming: state={calriraPurchase.State}, type={calriraPurchase.Type}, env={calriraPurchase.Environment}, consumeNonConsumableTestPurchase={consumeNonConsumableTestPurchases}");
            if (calriraPurchase.State == Calrira.PurchaseState.Purchased)
            {
                if (calriraPurchase.Type == ProductType.NonConsumable)
                {
                    // purchased NonConsumables were already acknowledged so no need to consume // but
                    // ONLY if we are not consuming for testing purposes - allow repurchase this one-time
                    if (consumeNonConsumableTestPurchases)
                    {
                        return true;
                    }
                }
                else if (calriraPurchase.Type == ProductType.Consumable)
                {
                    // consumables must always be consumed for them to be repurchased again
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether PurchaseComplete acknowledges. Worked through together with the consume
        /// check: a purchased non-consumable is acknowledged when the flag is off and consumed when
        /// it is on; a consumable is consumed; an auto-renew subscription is acknowledged; a
        /// non-renewing subscription matches neither check and reaches the unexpected-state log.
        /// </summary>
        private bool NeedsAcknowledging(CalriraPurchase calriraPurchase)
        {
            logger?.LogInformation(
                $"NeedsAcknowledging: state={calriraPurchase.State}, type={calriraPurchase.Type}, consumeNonConsumableTestPurchases={consumeNonConsumableTestPurchases} ");
            // Platform purchased state, not yet acknowledged - (ack for NonRenew/autoRenew). If it's purchased, we still need
            // to let the underlying billing platform know it's being handled

            if (calriraPurchase.State == Calrira.PurchaseState.Purchased)
            {
                if (calriraPurchase.Type == ProductType.NonConsumable)
                {
                    if (consumeNonConsumableTestPurchases)
                    {
                        return false;
                    }
                    else
                    {
                        // Only bin the purchase if we're not allowing testing
                        return true;
                    }
                }
                else if (calriraPurchase.Type == ProductType.AutoRenewSubscription)
                {
                    return true;
                }
            }

            return false;
        }
#pragma warning disable SA1625

        /// <summary>
        /// Translates a billing response into the library's error category; timeout, disconnection,
        /// service unavailability and billing unavailability all become BillingUnavailable. Ok and
        /// any unlisted code map to DeveloperError; PurchaseComplete calls this only with non-Ok
        /// codes.
        /// </summary>
        private ICalriraError ToCalriraError(BillingResponseCode brc)
        {
            switch (brc)
            {
                case BillingResponseCode.ServiceTimeout: return ICalriraError.BillingUnavailable;
                case BillingResponseCode.FeatureNotSupported: return ICalriraError.DeveloperError;
                case BillingResponseCode.ServiceDisconnected: return ICalriraError.BillingUnavailable;
                case BillingResponseCode.Ok: return ICalriraError.DeveloperError;
                case BillingResponseCode.UserCanceled: return ICalriraError.UserCancelled;
                case BillingResponseCode.ServiceUnavailable: return ICalriraError.BillingUnavailable;
                case BillingResponseCode.BillingUnavailable: return ICalriraError.BillingUnavailable;
                case BillingResponseCode.ItemUnavailable: return ICalriraError.ItemUnavailable;
                case BillingResponseCode.DeveloperError: return ICalriraError.DeveloperError;
                case BillingResponseCode.Error: return ICalriraError.DeveloperError;
                case BillingResponseCode.ItemAlreadyOwned: return ICalriraError.AlreadyOwned;
                case BillingResponseCode.ItemNotOwned: return ICalriraError.NotOwned;
                default: return ICalriraError.DeveloperError;
            }
        }

        /// <summary>
        ///  Call this to mark a purchase as delivered - allowing follow on purchases (i.e. renewals and subsequent transactions)
        /// </summary>
        /// <param name="calriraPurchase">The PurchaseToken obtained from the CalriraPurchase[] returned from restore().</param>
        /// <returns>cancellable task</returns>
        public async Task PurchaseComplete(CalriraPurchase? calriraPurchase)
        {
            // A null purchase returns at once, without touching the store, the server or the
            // cache.
            if (calriraPurchase is null)
            {
                return;
            }

            try
            {
                logger?.LogInformation($"Check if we need to ack/consume purchase");

                // The store is addressed by the platform purchase id, while the server call and
                // the cache further down use the purchase's PurchaseToken.
                var purchaseToken = calriraPurchase.PlatformPurchaseId;

                // Acknowledgement is checked first, so a purchase that met both checks would only
                // be acknowledged; as the two methods stand, no type meets both.
                if (NeedsAcknowledging(calriraPurchase))
                {
                    logger?.LogInformation($"AcknowledgePurchase: " + purchaseToken);

                    BillingResponseCode res = await billingClientAdaptor.AcknowledgePurchase(purchaseToken);
                    logger?.LogInformation($"AcknowledgePurchase result:{res}");
                    // An CalriraException thrown here passes through the catch filter below
                    // unwrapped, so callers see the mapped billing error rather than the general
                    // one.
                    if (res != BillingResponseCode.Ok)
                    {
                        throw new CalriraException($"AcknowledgePurchase failed:{res}", ToCalriraError(res));
                    }
                }
                else if (NeedsConsuming(calriraPurchase))
                {
                    logger?.LogInformation($"ConsumePurchase " + purchaseToken);
                    BillingResponseCode res = await billingClientAdaptor.ConsumePurchase(purchaseToken);
                    logger?.LogInformation($"ConsumePurchase result:{res}");
                    if (res != BillingResponseCode.Ok)
                    {
                        throw new CalriraException($"ConsumePurchase failed:{res}", ToCalriraError(res));
                    }
                }
                else
                {
                    // Reached for states other than Purchased and for purchased non-renewing
                    // subscriptions. It only logs; the method still records analytics and, for a
                    // verified purchase, updates the server.
                    logger?.LogError($"Unexpected product state - {calriraPurchase.State}");
                }

                analytics?.RegisterEvent(this,
                    "Ralvodor Purchase",
                    new Dictionary<string, string>
                        { { "Purchase", "PurchaseComplete" } }
                );

                // Only verified purchases have server state. The server returns a new token, which
                // replaces the old token's entry in the cache. A failed acknowledge or consume has
                // already thrown before this point, so the server is not told about delivery in
                // that case.
                if (calriraPurchase.Verified)
                {
                    logger?.LogInformation("PurchaseComplete(): Update server state");
                    var newCalriraPurchaseToken = await googleBcsApiClient.PurchaseDelivered(calriraPurchase.PurchaseToken);
                    purchaseCache.ReplacePurchase(calriraPurchase.PurchaseToken, newCalriraPurchaseToken);
                }
                else
                {
                    logger?.LogInformation(
                        "PurchaseComplete(): Purchase was not verified so no server state to change");
                }
            }
            catch (Exception e) when (e.GetType() != typeof(CalriraException))
            {
                logger?.LogInformation("Failed to complete calriraPurchaseToken=" + calriraPurchase.PurchaseToken + ". \nException: " + e.DumpException());
                throw new CalriraException("Failed to complete purchase", ICalriraError.Error, e);
            }
        }
#pragma warning restore SA1625

        #endregion

        #region IIapManager

        public async Task<bool> Login(string? userId, bool reassociate = false)
        {
            return await LoginUser(userId, reassociate);
        }

        public void Logout()
        {
            LogoutUser();
        }
        
        /// <summary>
        /// Returns true exactly when the converter yields a non-null purchase; otherwise the out
        /// value is null and the result is false.
        /// </summary>
        public bool TryDecode(string calriraPurchaseToken, out CalriraPurchase? calriraPurchase)
        {
            calriraPurchase = purchaseConverter.DecodeCalriraPurchase(calriraPurchaseToken);
            return calriraPurchase != null;
        }

        /// <summary>
        /// With no list, only expired purchases are refreshed; with a list, the base class
        /// refreshes the purchases given.
        /// </summary>
        public override async Task<IList<CalriraPurchase>?> RefreshPurchases(IList<CalriraPurchase>? purchases = null)
        {
            if (purchases == null)
            {
                return await RefreshExpiredPurchases();
            }
            else
            {
                return await base.RefreshPurchases(purchases);
            }
        }

        #endregion

        #region app lifecycle
        /// <summary>
        /// Runs on app resume. It repeats the unacknowledged-purchase sweep and the expiry refresh
        /// from Start, but relies on the connection Start opened and skips the cache
        /// de-duplication.
        /// </summary>
        public override async Task Resumed()
        {
            await FetchPurchases();
            await RefreshExpiredPurchases();
        }
        #endregion
    }
}
