using System;
using System.IO;
using System.Reflection;
using GalveTor.Server;

namespace GalveTor.Tests.Kit
{
    // Starts the backend replacement on a free loopback port and the program the way the console host does,
    // with the app's stored base URL pointing at that server. One session at a time (tests run one by one).
    public sealed class AppSession : IDisposable
    {
        public RunningServer Server { get; }
        public AndroidHost.Host Host { get; } = new AndroidHost.Host();
        public string Data { get; }
        public string Screen { get; private set; }

        public AppSession(params string[] extraArgs)
        {
            ResetAppStatics();
            var root = Path.Combine(Path.GetTempPath(), "galvetor-tests", Guid.NewGuid().ToString("N"));
            Data = Path.Combine(root, "app");
            Server = GalveTorServer.Start(0, Path.Combine(root, "server"));
            var args = new System.Collections.Generic.List<string> { "--data", Data, "--set", Constants.STORAGE_KEY_FOR_BASE_URL + "=" + Server.BaseUrl };
            args.AddRange(extraArgs);
            Screen = Host.Start(args.ToArray());
        }

        // Runs one host command (tap, type, back, push, photo, intent, screen) and returns the screen after it.
        // Adding a vehicle opens the Android reminder-reliability prompt until its disclaimer is confirmed: the
        // user closes it and confirms, as on a phone.
        public string Do(string command)
        {
            Screen = Host.Execute(command);
            if (Screen.Contains("=== AndroidReminderSettingsPopup ==="))
            {
                Host.Execute("tap Close");
                Screen = Host.Execute("tap I Confirm");
            }
            return Screen;
        }

        // The app keeps its pages, flags and garage in statics that outlive a session inside the test process
        // (a later session would open on the old navigation stack): put them back as a new process finds them.
        public static void ResetAppStatics()
        {
            foreach (var name in new[] { "navPage", "homePage", "garagePage", "vehicleNotesPage", "motHistoryPage", "mileageDataPage", "vehicleCheckPage", "vehicleDetailsPage", "mainTabbedPage" })
                typeof(GalveTorApp).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, null);
            GalveTorApp.IsNewAppVersion = GalveTorApp.IsFirstUse = GalveTorApp.IsAppPageSet = false;
            BaseContentPage.HasDisplayedStartupMessage = false;
            Constants.MAXIMUM_REG_CHARS = 7;
            var lazy = (Lazy<VelmeVikService>)typeof(VelmeVikService).GetField("lazy", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (lazy.IsValueCreated) lazy.Value.Vehicles.Clear();
            foreach (var name in new[] { "httpCache", "lastStartupResponse", "lastAuthCookie", "lastBaseServiceUrl" })
                typeof(SimpleService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
            const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
            if (GalveTor.Droid.MainActivity.IsKernelBindingsDone)
            {
                var factory = Ninject.ResolutionExtensions.Get<GalveTor.Services.IObjectFactory>(NinjectKernel.Instance.kernel);
                factory.GetType().GetField("cachedConstructedPurchaseManager", any).SetValue(factory, null);
                GalveTor.Droid.Services.ObjectFactoryAndroid.calrira = null;
            }
            var alarms = typeof(Android.App.AlarmManager).GetField("Instance", any).GetValue(null);
            alarms.GetType().GetField("alarms", any).SetValue(alarms, null);
        }

        public void Dispose()
        {
            Host.Stop();
            Server.Dispose();
        }
    }
}
