using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrira.Common;
using Microsoft.Extensions.Logging;

using ICalriraLogger = Calrira.Common.ILogger;
using NetILogger = global::Microsoft.Extensions.Logging.ILogger;

namespace Calrira.Droid
{
    /// <summary>
    /// App mode, to use Calrira BCS for app purchase validation and verification - Android IAP Manager builder
    /// </summary>
    public class GoogleInAppPurchasingBuilder
    {
        string packageName = null;
        readonly IList<string> nonConsumableProducts;
        readonly IList<string> consumableProducts;
        readonly IList<string> autoRenewSubscriptionProducts;
        readonly IList<string> nonRenewSubscriptionProducts;
        bool consumeNonConsumableTestPurchases = false;

        ICalriraLogger logger;        
        IPurchaseHandler purchaseHandler = null;
        IRevokedHandler revokedHandler = null;
        string calriraPurchasesPublicKey = null;
        string serverBaseUrl = null;
        Func<Android.App.Activity> activityResolver;
        string mobilePlatformVersion = null;        
        string uniqueInstallId = null;
        string mobileAppVersion = null;
        IAnalytics analytics = null;

        public GoogleInAppPurchasingBuilder()
        {
            nonConsumableProducts = new List<string>();
            consumableProducts = new List<string>();
            autoRenewSubscriptionProducts = new List<string>();
            nonRenewSubscriptionProducts = new List<string>();
        }

        /// <summary>
        /// Backend server, to use Calrira BCS for app purchase validation and verification
        /// </summary>
        /// <param name="isHttps"></param>
        /// <param name="domain"></param>
        /// <param name="port">if equals to 80 for Http, or equals to 443 for Https, port is omitted</param>
        /// <returns></returns>
        public GoogleInAppPurchasingBuilder SetServer(bool isHttps, string domain, int port = 0)
        {
            string protocol = isHttps ? "https" : "http";
            bool omitPort = isHttps && (port == 443 || port == 0) || (!isHttps && (port == 80 || port == 0));

            if (omitPort)
            {
                serverBaseUrl = protocol + "://" + domain + "/api/bcs";
            }
            else
            {
                serverBaseUrl = string.Format("{0}://{1}:{2}/api/bcs", protocol, domain, port);
            }

            return this;
        }

        /// <summary>
        /// Mark the client app version, which is used to calculate analytics
        /// </summary>
        /// <returns></returns>
        public GoogleInAppPurchasingBuilder SetAppVersion(string version)
        {
            mobileAppVersion = version;
            return this;
        }

        public GoogleInAppPurchasingBuilder EnableConsumeNonConsumableTestPurchases()
        {
            consumeNonConsumableTestPurchases = true;

            return this;
        }

        /// <summary>
        /// Register non-consumable products.
        ///
        /// Google Play treats Non-Consumable product as consumable product and
        /// allow it to be consume and bought multiple times.
        /// </summary>
        public GoogleInAppPurchasingBuilder RegisterNonConsumableProducts(IList<string> productIds)
        {
            foreach(var productId in productIds)
            {
                if (!nonConsumableProducts.Contains(productId))
                    nonConsumableProducts.Add(productId);
            }
            return this;
        }

        /// <summary>
        /// Register consumable products.
        ///
        /// Google Play Service Backend will consume purchase and move the product out
        /// of circulation automatically.
        ///
        /// Please notice that:
        /// - when you turn on ConsumeNonConsumableTestPurchases,
        ///   Google Play treats Non-Consumable product as consumable product and allow
        ///   it to be consume and bought multiple times. and You should register test
        ///   purchase as Consumable.
        /// </summary>
        public GoogleInAppPurchasingBuilder RegisterConsumableProducts(IList<string> productIds)
        {
            foreach(var productId in productIds)
            {
                if (!consumableProducts.Contains(productId))
                    consumableProducts.Add(productId);
            }

            return this;
        }

        public GoogleInAppPurchasingBuilder RegisterAutoRenewSubscriptionProducts(IList<string> productIds)
        {
            foreach(var productId in productIds)
            {
                if (!autoRenewSubscriptionProducts.Contains(productId))
                    autoRenewSubscriptionProducts.Add(productId);
            }

            return this;
        }

        public GoogleInAppPurchasingBuilder RegisterNonRenewSubscriptionProducts(IList<string> productIds)
        {
            foreach(var productId in productIds)
            {
                if (!nonRenewSubscriptionProducts.Contains(productId))
                    nonRenewSubscriptionProducts.Add(productId);
            }

            return this;
        }

        /// <summary>
        /// Enables logging through the given logger
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public GoogleInAppPurchasingBuilder EnableLogging(NetILogger logger)
        {
            this.logger = new LoggerAdaptor(logger);
            return this;
        }

        public GoogleInAppPurchasingBuilder RegisterPurchaseHandler(IPurchaseHandler handler)
        {
            purchaseHandler = handler;
            return this;
        }

        public GoogleInAppPurchasingBuilder RegisterRevokeHandler(IRevokedHandler handler)
        {
            revokedHandler = handler;
            return this;
        }

        /// <summary>
        /// Google and Apple may each require your app to supply a unique ID in its requests. Your app generates and sends this ID with its requests.
        ///
        /// For Android, this should be your app's package name. For example: com.example.testApp.
        /// For the application that you distribute on Google Play store, packageName value must match the package attribute in the AndroidManifest.xml file
        /// of your Android project. This name must be unique across the entire Android platform.
        /// To avoid conflicts with package names used by other applications, Android developers follow the same naming convention used for Java packages.
        /// </summary>
        /// <param name="packageName"></param>
        /// <returns></returns>
        public GoogleInAppPurchasingBuilder SetPackageName(string packageName)
        {
            this.packageName = packageName;
            return this;
        }

        /// <summary>
        /// Public Key for validating signed responses from the server
        /// </summary>
        /// <param name="key"></param>
        public GoogleInAppPurchasingBuilder SetCalriraPurchasesPublicKey(string key)
        {
            calriraPurchasesPublicKey = key;
            return this;
        }

        /// <summary>
        /// Provides resolver to get current activity dynamically
        /// </summary>
        /// <param name="resolver"></param>
        public GoogleInAppPurchasingBuilder SetActivityResolver(Func<Android.App.Activity> resolver)
        {
            activityResolver = resolver;
            return this;
        }

        /// <summary>
        /// Mobile platform versions are exposed on platform, for example,
        /// you can set osVersion or runtimeVersion to this value
        /// </summary>
        /// <param name="mobilePlatformVersion"></param>
        /// <returns></returns>
        public GoogleInAppPurchasingBuilder SetMobilePlatformVersion(string mobilePlatformVersion)
        {
            this.mobilePlatformVersion = mobilePlatformVersion;
            return this;
        }

        /// <summary>
        /// Provide an app scope unique key to identify mobile install event, in case Calrira fails to generate one
        /// </summary>
        /// <param name="uniqueInstallId"></param>
        /// <returns></returns>
        public GoogleInAppPurchasingBuilder SetUniqueInstallId(string uniqueInstallId)
        {
            this.uniqueInstallId = uniqueInstallId;
            return this;
        }

        /// <summary>
        /// Mark the client app version, which is used to calculate analytics
        /// </summary>
        /// <returns></returns>
        public GoogleInAppPurchasingBuilder SetMobileAppVersion(string mobileAppVersion)
        {
            this.mobileAppVersion = mobileAppVersion;
            return this;
        }

        /// <summary>
        /// Analytics is optional, you can register your implementation that sends app
        /// lifecycle events and originated purchase actions i.e. launch, active, adPurchase etc...
        /// to your analytics server
        /// </summary>
        public GoogleInAppPurchasingBuilder SetAnalytics(IAnalytics analytics)
        {
            this.analytics = analytics;
            return this;
        }

        public GoogleIapManager Build()
        {
            if (string.IsNullOrEmpty(packageName))
            {
                throw new ICalriraException("No package name specified", ICalriraError.NoAppIdSpecified);
            }

            if (calriraPurchasesPublicKey == null)
            {
                throw new ICalriraException("A Public Key for Validating Signed Calrira Purchase Data must be provided: SetCalriraPurchasesPublicKey()", ICalriraError.MustBeImplemented);
            }

            if (nonConsumableProducts?.Count == 0 &&
                consumableProducts?.Count == 0 &&
                autoRenewSubscriptionProducts?.Count == 0 &&
                nonRenewSubscriptionProducts?.Count == 0)
            {
                throw new ICalriraException("No products registered", ICalriraError.NoProductsRegistered);
            }

            if (activityResolver == null)
            {
                throw new ICalriraException("An activity resolver is required for Android: SetActivityResolver()", ICalriraError.MustBeImplemented);
            }

            if (string.IsNullOrEmpty(serverBaseUrl))
            {
                serverBaseUrl = Constants.CalriraServerBaseUrl;
            }

            if (mobilePlatformVersion == null)
            {
                throw new ICalriraException("Mobile platform version must be provided: SetMobilePlatformVersion()", ICalriraError.MustBeImplemented);
            };            

            if (mobileAppVersion == null)
            {
                throw new ICalriraException("Mobile App version must be provided: SetMobileAppVersion()", ICalriraError.MustBeImplemented);
            }

            var billingClient = new BillingClientAdaptor.BillingClientAdaptor(logger, activityResolver);
            var storageDir = CreateStorageDir();
            var kvStore = new KeyValStore(storageDir, packageName, logger);

            if (uniqueInstallId == null)
            {
                if (kvStore.TryGetValue<string>(Constants.STORAGE_TOKEN_UNIQUE_INSTALL_ID, out string uid))
                {
                    uniqueInstallId = uid;
                    logger?.LogInformation("using self allocated installId: " + uniqueInstallId);
                }
                else
                {
                    uniqueInstallId = Guid.NewGuid().ToString();
                    logger?.LogInformation("self allocating installId: " + uniqueInstallId);
                    kvStore.Set(Constants.STORAGE_TOKEN_UNIQUE_INSTALL_ID, uniqueInstallId);
                }
            }
            else
            {
                logger?.LogInformation("using app assigned installId: " + uniqueInstallId);
            }

            logger?.LogInformation($"Building Google In App Manager:\n baseUrl={this.serverBaseUrl}");

            var httpClient = new HttpClientImplementation(new System.Net.Http.HttpClient());
            var platformPurchaseConverter = new PlatformPurchaseConverter();
            var calriraJwt = new CalriraJwtHelper(logger);
            var purchaseConverter = new PurchaseConverter(logger, calriraJwt, calriraPurchasesPublicKey, platformPurchaseConverter);
            var purchasesStore = new PurchasesStore(kvStore, logger);
            var purchasesCache = new PurchaseCacheManager(purchasesStore, purchaseConverter, logger);
            var apiClient = new GoogleBCSApiClient(serverBaseUrl, packageName, "google/v1",
                                                   logger, mobilePlatformVersion, uniqueInstallId, mobileAppVersion, analytics, httpClient);
            var apiTracker = new GoogleIapManager(billingClient,
                                                  serverBaseUrl,
                                                  activityResolver,
                                                  calriraPurchasesPublicKey,
                                                  purchaseHandler,
                                                  revokedHandler,
                                                  packageName,
                                                  kvStore,
                                                  consumeNonConsumableTestPurchases,
                                                  mobilePlatformVersion,
                                                  uniqueInstallId,
                                                  mobileAppVersion,
                                                  analytics,
                                                  storageDir,
                                                  httpClient,
                                                  apiClient,
                                                  purchaseConverter,
                                                  purchasesCache,
                                                  nonConsumableProducts,
                                                  consumableProducts,
                                                  autoRenewSubscriptionProducts,
                                                  nonRenewSubscriptionProducts,
                                                  logger);
            return apiTracker;
        }

        private void StorageDirPatch1(string appId, string newDir)
        {
            string filesDirOld = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string oldPath = Path.Combine(filesDirOld, appId + "_key_val_store.json");
            string newPath = Path.Combine(newDir, "key_val_store.json");

            logger?.LogInformation("oldPath=" + oldPath + ", newPath=" + newPath);
            if (File.Exists(oldPath))
            {
                logger?.LogInformation("oldPath exists");
                if (File.Exists(newPath))
                {
                    logger?.LogInformation("newPath already exists, so just delete the oldPath");
                    File.Delete(oldPath);
                }
                else
                {
                    logger?.LogInformation("Moving oldPath to newPath");
                    // copy and delete ..
                    File.Copy(oldPath, newPath);
                    File.Delete(oldPath);
                }
            }
        }

        private string CreateStorageDir()
        {
            string filesDirRoot = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string filesDir = Path.Combine(filesDirRoot, "billingsom");

            logger?.LogInformation("Calrira Storage Dir=" + filesDir);
            System.IO.Directory.CreateDirectory(filesDir);

            StorageDirPatch1(this.packageName, filesDir);

            return filesDir;
        }
    }
}
