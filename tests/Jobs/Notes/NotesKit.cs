using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.BillingClient.Api;
using GalveTor.Tests.CalriraTests;
using GalveTor.Tests.Kit;
using Newtonsoft.Json;
using Ninject;
using Newtonsoft.Json.Linq;

namespace GalveTor.Tests.Jobs.Notes
{
    // Helpers for the notes-tab jobs: reach the tab of a garage vehicle, read the alarms the app set,
    // and run a session as a premium user.
    internal static class NotesKit
    {
        // A new program start as after a fresh install. The garage, the pages, the purchase manager and the alarm list
        // live in process-wide singletons that a fresh data folder does not empty, so a session started
        // after another one would inherit its cars, its premium state and its alarms.
        public static AppSession Start()
        {
            const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
            var lazy = (Lazy<VelmeVikService>)typeof(VelmeVikService).GetField("lazy", any).GetValue(null);
            if (lazy.IsValueCreated) lazy.Value.Vehicles.Clear();
            if (GalveTor.Droid.MainActivity.IsKernelBindingsDone)
            {
                var factory = NinjectKernel.Instance.kernel.Get<GalveTor.Services.IObjectFactory>();
                factory.GetType().GetField("cachedConstructedPurchaseManager", any).SetValue(factory, null);
                GalveTor.Droid.Services.ObjectFactoryAndroid.calrira = null;
            }
            foreach (var page in typeof(GalveTorApp).GetFields(any).Where(f => f.IsStatic && typeof(Xamarin.Forms.Page).IsAssignableFrom(f.FieldType)))
                page.SetValue(null, null);
            var alarms = typeof(Android.App.AlarmManager).GetField("Instance", any).GetValue(null);
            alarms.GetType().GetField("alarms", any).SetValue(alarms, null);
            return new AppSession();
        }

        // Search, tap the plate on the MOT History tab (adds it to the garage), open the Notes tab.
        public static string OpenNotesOfGarageVehicle(AppSession app, string reg, string plate)
        {
            // A premium user first sees the app say it could not verify the purchase (no purchase server).
            if (app.Screen.Contains("purchase interrupted")) app.Do("tap OK");
            app.Do("type VehicleRegText " + reg);
            app.Do("tap SearchButton");
            app.Do("tap MOT History");
            app.Do("tap " + plate);
            return app.Do("tap VehicleNotesPage");
        }

        // The alarms the Android stand-in holds: local trigger time and the notification text.
        public static List<(DateTime When, string Message)> Alarms(AppSession app)
        {
            var path = Path.Combine(app.Data, "alarms.json");
            var text = "";
            for (int i = 0; i < 20 && (text = File.Exists(path) ? File.ReadAllText(path) : "[]").Length == 0; i++) System.Threading.Thread.Sleep(100); // written while read
            return JArray.Parse(text)
                .Select(a => (DateTimeOffset.FromUnixTimeMilliseconds((long)a["TriggerAtMillis"]).LocalDateTime, (string)a["Extras"]?["message"]))
                .OrderBy(a => a.Item1).ToList();
        }

        // Runs body with a Play Store where the user already owns lifetime premium (unacknowledged, as
        // after a purchase) and with Calrira's store in a fresh folder; restores the unpaid store after.
        public static void AsPremiumUser(Action body)
        {
            CalriraTestKit.NewConfigHome();
            PlayStore.Current = new PremiumOwnedStore();
            try
            {
                body();
            }
            finally
            {
                PlayStore.Current = new PlayStore();
                CalriraTestKit.NewConfigHome();
            }
        }

    }

    internal class PremiumOwnedStore : PlayStore
    {
        public PremiumOwnedStore()
        {
            var token = Guid.NewGuid().ToString("N");
            var time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Owned.Add(new KeyValuePair<string, Purchase>(BillingClient.SkuType.Inapp, new Purchase
            {
                OrderId = "GPA." + token.Substring(0, 8),
                PurchaseToken = token,
                PurchaseState = Android.BillingClient.Api.PurchaseState.Purchased,
                PurchaseTime = time,
                Signature = "test-signature",
                Products = new List<string> { "premium.lifetime" },
                OriginalJson = JsonConvert.SerializeObject(new
                {
                    orderId = "GPA." + token.Substring(0, 8),
                    packageName = "com.getgalvetor.galvetor",
                    productId = "premium.lifetime",
                    purchaseTime = time,
                    purchaseState = 0,
                    purchaseToken = token,
                    quantity = 1,
                    acknowledged = false
                })
            }));
        }
    }
}
