/*
 * Builds the purchase manager and the Calrira billing client, connects them to each other, and
 * caches the result. The first GetPurchaseManager call resolves the services from the kernel,
 * constructs the manager and registers it as the purchase and revoke handler. It then builds the
 * client with the product lists and device details, starts it and initialises the manager. Later
 * calls return the cached manager, and the static semaphore makes concurrent first calls wait so
 * that only one of them builds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Calrira;
using Calrira.Droid;
using Ninject;
using Plugin.CrossShovePlugin;
using Plugin.Media;
using Plugin.Permissions;
using PubSub;
using GalveTor.Droid.Services;
using GalveTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTor.Droid.Services
{
    public class ObjectFactoryAndroid : IObjectFactory
    {
        /// <summary>
        /// Static, and set only once the billing client is built; GetCalrira returns null before
        /// that.
        /// </summary>
        public static ICalrira calrira;
        static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// This is a per-instance cache; the factory is bound as a singleton, so there is one cache
        /// per kernel.
        /// </summary>
        PurchaseManager cachedConstructedPurchaseManager;

        /// <summary>
        /// Errors are reported, not thrown. If the manager's construction throws, null is returned
        /// and the next call tries again. Once the manager is assigned, later calls return it
        /// whether or not the billing steps after it finished.
        /// </summary>
        public async Task<PurchaseManager> GetPurchaseManager()
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                if (cachedConstructedPurchaseManager != null)
                {
                    return cachedConstructedPurchaseManager;
                }
                Logger.Log(this, "GetPurchaseManager - Android is creating the purchase manager");

                var storageService = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();
                var featureService = NinjectKernel.Instance.kernel.Get<FeatureService>();
                var simpleService = NinjectKernel.Instance.kernel.Get<SimpleService>();
                NinjectKernel.Instance.kernel.Get<PurchaseManager>();
                var authService = NinjectKernel.Instance.kernel.Get<AuthService>();
                // Assigned before the builder runs because the builder registers this same
                // instance as the purchase and revoke handler.
                cachedConstructedPurchaseManager = new PurchaseManager(
                    storageService,
                    featureService,
                    simpleService,
                    authService);

                //Should match base google account
                var builder = new GoogleInAppPurchasingBuilder()
                .SetPackageName(Xamarin.Essentials.AppInfo.PackageName)
                .SetCalriraPurchasesPublicKey("-----BEGIN PUBLIC KEY-----\nYOUR_GOOGLE_PLAY_BILLING_PUBLIC_KEY\n-----END PUBLIC KEY-----")
                .RegisterPurchaseHandler(cachedConstructedPurchaseManager)
                .RegisterRevokeHandler(cachedConstructedPurchaseManager)
                    .RegisterAutoRenewSubscriptionProducts(new List<string> { 
                        "premium.yearly", 
                    }) 
                    .RegisterConsumableProducts(new List<string> {
                        "com.getgalvetor.galvetor.basicvehiclecheck",
                        "com.getgalvetor.galvetor.salvagevehiclecheck",
                        "com.getgalvetor.galvetor.advancedvehiclecheck",
                        "com.getgalvetor.galvetor.detailedvehiclespec",
                        "basicvehiclecheck.discounted",
                        "salvagevehiclecheck.discounted",
                        "advancedvehiclecheck.discounted",
                        "detailedvehiclespec.discounted"
                    })
                    .RegisterNonConsumableProducts(new List<string> {
                        "com.getgalvetor.galvetor.premium",
                        "premium.lifetime"

                    })
                .SetActivityResolver(() => Xamarin.Essentials.Platform.CurrentActivity)
                .EnableLogging(new MsLoggerAdaptor())
                .SetMobileAppVersion(Xamarin.Essentials.AppInfo.VersionString)
                .SetAnalytics(new CalriraAnalyticsAdaptor())
                .SetMobilePlatformVersion(Xamarin.Essentials.DeviceInfo.VersionString);
                // The stored install id is optional; when it is empty the builder is left without
                // one.
                var uniqueBillingGuid = storageService.getValueAsString(Constants.STORAGE_KEY_INSTALL_ID);
                if (!String.IsNullOrEmpty(uniqueBillingGuid))
                {
                    builder.SetUniqueInstallId(uniqueBillingGuid); //we double check this is legacy from old accounts opposed to just creating a new one for each install
                }

                // The static field is only assigned once Build returns, so GetCalrira keeps
                // returning null if an earlier step threw.
                calrira = builder.Build();
                // The client is given to the manager before Start, so the manager already holds it
                // when Start and InitialiseAsync run.
                cachedConstructedPurchaseManager.SetCalriraClient(calrira);
                await calrira.Start();
                await cachedConstructedPurchaseManager.InitialiseAsync(); //this must be called immediately after billing lib setup or initial queries wont be happening

            }
            catch (Exception ex)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_CALRIRA_INIT_ERROR, this, ex, new Dictionary<string, string> { { "ErrorMessage", ex.Message } });
            }
            finally
            {
                // Released in finally, so a failed build does not block later callers.
                semaphoreSlim.Release();
            }
            return cachedConstructedPurchaseManager;
        }

        /// <summary>
        /// Returns the static client without building it, so callers get null until
        /// GetPurchaseManager has built the client.
        /// </summary>
        public ICalrira GetCalrira()
        {
            return calrira;
        }
    }
}
