using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Calrira;
using Calrira.Droid;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace GalveTor.Tests.CalriraTests
{
    internal static class CalriraTestKit
    {
        /// <summary>
        /// Two consumables, one non-consumable and one subscription: the four products the job
        /// tests count.
        /// </summary>
        public static readonly List<string> Consumables = new List<string> { "basic.check", "advanced.check" };
        public static readonly List<string> NonConsumables = new List<string> { "premium.lifetime" };
        public static readonly List<string> Subscriptions = new List<string> { "premium.yearly" };

        // Calrira keeps key_val_store.json under SpecialFolder.ApplicationData, which is XDG_CONFIG_HOME here.
        [ModuleInitializer]
        internal static void KeepConfigInTemp() => NewConfigHome();

        /// <summary>
        /// Sets a process-wide variable, so it affects every manager built afterwards; each call
        /// makes a new unique folder.
        /// </summary>
        public static string NewConfigHome()
        {
            var dir = Path.Combine(Path.GetTempPath(), "calrira-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            return dir;
        }

        /// <summary>
        /// Without a port, SetServer is never called and the builder keeps its own server settings.
        /// The activity resolver hands out a new Activity each time it is called.
        /// </summary>
        public static GoogleIapManager Build(IPurchaseHandler handler, int? serverPort = null)
        {
            var builder = new GoogleInAppPurchasingBuilder()
                .SetPackageName("com.example.calrira.tests")
                .SetCalriraPurchasesPublicKey("-----BEGIN PUBLIC KEY-----\nNOT_A_KEY\n-----END PUBLIC KEY-----")
                .RegisterPurchaseHandler(handler)
                .RegisterConsumableProducts(Consumables)
                .RegisterNonConsumableProducts(NonConsumables)
                .RegisterAutoRenewSubscriptionProducts(Subscriptions)
                .SetActivityResolver(() => new Activity())
                .EnableLogging(NullLogger.Instance)
                .SetMobileAppVersion("1.0")
                .SetMobilePlatformVersion("14");
            if (serverPort != null)
            {
                builder.SetServer(false, "127.0.0.1", serverPort.Value);
            }
            return builder.Build();
        }

        // A loopback port nothing listens on.
        public static int ClosedPort()
        {
            // Port 0 asks the system for a free port, and the listener is stopped at once, so
            // connections to that port are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    internal class RecordingHandler : IPurchaseHandler
    {
        /// <summary>
        /// Only the first event counts, since TrySetResult ignores later ones. Continuations run
        /// asynchronously, so a test resuming after the await does not run inside the handler call.
        /// </summary>
        public TaskCompletionSource<(string Sku, CalriraPurchase Purchase, PurchaseStatus Status)> Heard { get; } =
            new TaskCompletionSource<(string, CalriraPurchase, PurchaseStatus)>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void PurchaseEventHandler(string sku, CalriraPurchase purchase, PurchaseStatus status, string message = null)
        {
            Heard.TrySetResult((sku, purchase, status));
        }
    }

    // A Play Store that takes payment: the purchase flow ends with a new, unacknowledged purchase.
    internal class PaidPlayStore : PlayStore
    {
        public override (BillingResult Result, IList<Purchase> Purchases) Purchase(Activity activity, BillingFlowParams billingFlowParams)
        {
            // Only the first product of the flow is bought. The token is a fresh 32-character
            // GUID, and the order id reuses its first 8 characters.
            var details = billingFlowParams.ProductDetailsParamsList[0].ProductDetails;
            var token = Guid.NewGuid().ToString("N");
            var time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // OriginalJson carries the same order, token and time, with acknowledged false, so the
            // purchase still needs acknowledging.
            var purchase = new Purchase
            {
                OrderId = "GPA." + token.Substring(0, 8),
                PurchaseToken = token,
                PurchaseState = Android.BillingClient.Api.PurchaseState.Purchased,
                PurchaseTime = time,
                Signature = "test-signature",
                Products = new List<string> { details.ProductId },
                OriginalJson = JsonConvert.SerializeObject(new
                {
                    orderId = "GPA." + token.Substring(0, 8),
                    packageName = "com.example.calrira.tests",
                    productId = details.ProductId,
                    purchaseTime = time,
                    purchaseState = 0,
                    purchaseToken = token,
                    quantity = 1,
                    acknowledged = false
                })
            };
            // Owned is inherited from PlayStore and is locked while the purchase is added under
            // its product type.
            lock (Owned)
            {
                Owned.Add(new KeyValuePair<string, Purchase>(details.ProductType, purchase));
            }
            // Ok with just this purchase, as for a completed payment.
            return (new BillingResult(BillingResponseCode.Ok), new List<Purchase> { purchase });
        }
    }
}
