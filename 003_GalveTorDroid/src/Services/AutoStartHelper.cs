using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using GalveTor.Droid.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalveTor.Services;
using GalveTor.Base;
using Xamarin.Forms;
using Xamarin;

namespace GalveTor.Droid.Services
{
    public static class AutoStartHelper
    {
        /// <summary>
        /// Shared across calls. Set by every TryIntent call that gets past StartActivity, including
        /// those from LaunchGalveTorAppSettings. OpenAutoStartSettings reads it to stop trying
        /// further entries.
        /// </summary>
        private static Intent LastSuccessfulIntent = null;
        private readonly static string DialogTitle = @"GalveTor";

        /// <summary>
        /// Tries the server's list in order and launches at most one screen: once any launch
        /// succeeds, LastSuccessfulIntent is set and every later entry, brand or generic, is passed
        /// over. Each alert is awaited before the launch so the user reads the text before the
        /// settings screen covers the app.
        /// </summary>
        public async static void OpenAutoStartSettings(BaseContentPage page)
        {
            var response = await new SimpleService().GetStartupResponse(false, false);
            if (response == null || !response.Success || response.AutoStartConfig == null)
                return;
            var autoStartConfig = response.AutoStartConfig;
            Activity context = Xamarin.Essentials.Platform.CurrentActivity;

            // Cleared so that a launch from an earlier call does not make this call skip every
            // entry.
            LastSuccessfulIntent = null;

            int genericCount = 0;
            bool displayedBrandIntentMessage = false;
            bool displayedGenericIntentMessage = false;

            // These lower-cased values are only logged; entries are never matched against them.
            var brand = Android.OS.Build.Brand.ToLower();
            var manufacturer = Android.OS.Build.Manufacturer.ToLower();
            var model = Android.OS.Build.Model.ToLower();
            var type = Android.OS.Build.Type.ToLower();
            Logger.Log(typeof(AutoStartHelper), @"OpenAutoStartSettings Brand:" +
                brand + @" manufacturer:" +
                manufacturer + @" model:" +
                model + @" type:" +
                type);

            foreach (var intentFromServer in autoStartConfig.AutoStartIntents)
            {
                // Case-sensitive match; any other value makes the entry a brand entry.
                if (intentFromServer.Brand.Equals(@"generic"))
                {
                    if (LastSuccessfulIntent == null && autoStartConfig.RunGenericsIfNoBrandIntentsFound)
                    {
                        // The post-increment gives zero only for the first generic entry reached,
                        // so the lead-in text shows at most once per call.
                        if (genericCount++ == 0)
                        {
                            // Ensure we only display this once, if not then the user may see this multiple times
                            if (!displayedGenericIntentMessage)
                            {
                                if (autoStartConfig.TextBeforeTryingGenerics != null && autoStartConfig.TextBeforeTryingGenerics.Length > 0)
                                    await page.DisplayAlert(DialogTitle, autoStartConfig.TextBeforeTryingGenerics, @"OK");
                            }
                        }

                        // For generic entries only Package is searched for a marker naming the
                        // settings action; Component is not used.
                        if (intentFromServer.Package != null && intentFromServer.Package.ToLower().IndexOf("actionapplicationdetailssettings") != -1)
                        {
                            Logger.Log(typeof(AutoStartHelper), @"OpenAutoStartSettings Generic - ActionApplicationDetailsSettings reached");

                            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                            intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));

                            // No existence check here, because these are platform settings
                            // actions. If one is missing, the launch throws and TryIntent returns
                            // false.
                            if (TryIntent(intent, false))
                            {
                                // There's no way to know if the launch has worked, so it is treated as a success.
                                displayedGenericIntentMessage = true;
                            }
                        }
                        else if (intentFromServer.Package != null && (intentFromServer.Package.ToLower().IndexOf("actionmanagepplicationssettings") != -1 || intentFromServer.Package.ToLower().IndexOf("actionmanageapplicationssettings") != -1))
                        {
                            Logger.Log(typeof(AutoStartHelper), @"OpenAutoStartSettings Generic - ActionManageApplicationsSettings reached");

                            var intent = new Intent(Android.Provider.Settings.ActionManageApplicationsSettings);

                            if (TryIntent(intent, false))
                            {
                                // There's no way to know if the launch has worked, so it is treated as a success.
                                displayedGenericIntentMessage = true;
                            }
                        }
                    }
                    else
                    {
                        Logger.Log(typeof(AutoStartHelper), @"OpenAutoStartSettings Generic " + intentFromServer.Package + "- Skipped because vendor specific intent launched earlier");
                    }
                }
                else if (LastSuccessfulIntent == null)
                {
                    var intent = new Intent();
                    intent.SetComponent(new ComponentName(intentFromServer.Package, intentFromServer.Component));

                    if (IsIntentExists(intent))
                    {
                        // The entry's own Instructions win over the shared text. If the launch
                        // below throws, the next resolving entry shows its text again, since the
                        // flag is set only on success.
                        if (!displayedBrandIntentMessage)
                        {
                            if (intentFromServer.Instructions != null && intentFromServer.Instructions.Length > 0)
                                await page.DisplayAlert(DialogTitle, intentFromServer.Instructions, "OK");
                            else if (autoStartConfig.TextBeforeBrandIntents != null && autoStartConfig.TextBeforeBrandIntents.Length > 0)
                                await page.DisplayAlert(DialogTitle, autoStartConfig.TextBeforeBrandIntents, "OK");
                        }

                        if (TryIntent(intent, true))
                        {
                            // There's no way to know if the launch has worked, so it is treated as a success.
                            displayedBrandIntentMessage = true;
                        }
                    }
                }
            }

            Logger.Log(typeof(AutoStartHelper), string.Format(@"OpenAutoStartSettings resolved successful intent:{0}", LastSuccessfulIntent));

            // At most one launch happens per call, so the two flags are never both true and at
            // most one closing text is shown.
            if (LastSuccessfulIntent == null)
            {
                if (autoStartConfig.TextIfNoIntentsRun != null && autoStartConfig.TextIfNoIntentsRun.Length > 0)
                    await page.DisplayAlert(DialogTitle, autoStartConfig.TextIfNoIntentsRun, "OK");
            }
            else
            {
                if (displayedBrandIntentMessage && !displayedGenericIntentMessage)
                {
                    if (autoStartConfig.TextIfOnlyBrandIntentsRun != null && autoStartConfig.TextIfOnlyBrandIntentsRun.Length > 0)
                        await page.DisplayAlert(DialogTitle, autoStartConfig.TextIfOnlyBrandIntentsRun, "OK");
                }

                if (displayedGenericIntentMessage && !displayedBrandIntentMessage)
                {
                    if (autoStartConfig.TextIfOnlyGenericsRun != null && autoStartConfig.TextIfOnlyGenericsRun.Length > 0)
                        await page.DisplayAlert(DialogTitle, autoStartConfig.TextIfOnlyGenericsRun, "OK");
                }
            }
        }

        /// <summary>
        /// Returns true when StartActivity does not throw, even though the screen may not be the
        /// one the user needs. A success is recorded in LastSuccessfulIntent; a failure leaves that
        /// field unchanged.
        /// </summary>
        private static bool TryIntent(Intent intent, bool checkExists = true)
        {
            Activity context = Xamarin.Essentials.Platform.CurrentActivity;

            try
            {
                if (checkExists == false || IsIntentExists(intent))
                {
                    // Note that at this stage we don't know if the intent launched correctly!  Some PreferredNetwork
                    // etc do not support StartActiviyResult so we can't know.  It would be best if we got the server
                    // to understand if the launch was OK (but it may not know until we notify the server if it's launch
                    // was successful - depending on how new the intent is on the device).
                    Logger.Log(typeof(AutoStartHelper), string.Format(@"tryIntent '{0}' - trying", intent));
                    context.StartActivity(intent);
                }
                else
                {
                    Logger.Log(typeof(AutoStartHelper), string.Format(@"tryIntent '{0}' - does not exist", intent));
                }
            }
            catch (Exception e)
            {
                Logger.Log(typeof(AutoStartHelper), string.Format(@"tryIntent '{0}' Exception:'{1}'", intent, e.Message));
                return false;
            }

            Logger.Log(typeof(AutoStartHelper), string.Format(@"tryIntent '{0}' - assumed success!", intent));
            LastSuccessfulIntent = intent;
            return true;
        }

        /// <summary>
        /// MatchDefaultOnly limits the query to activities in the default category. Needs a current
        /// activity.
        /// </summary>
        public static bool IsIntentExists(Intent intent)
        {
            Activity context = Xamarin.Essentials.Platform.CurrentActivity;
            return context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count > 0;
        }

        /// <summary>
        /// Counts non-generic entries whose component resolves here, and a duplicate entry counts
        /// each time. Returns 0 when the response is null, unsuccessful or has no config, so 0 does
        /// not tell a missing config from an unsupported phone.
        /// </summary>
        public static async Task<int> GetQtyOfBrandIntentsFound()
        {
            int count = 0;
            
            var response = await new SimpleService().GetStartupResponse(false, false);
            if (response != null && response.Success && response.AutoStartConfig != null)
            {
                var autoStartConfig = response.AutoStartConfig;

                var brand = Android.OS.Build.Brand.ToLower();
                var manufacturer = Android.OS.Build.Manufacturer.ToLower();
                var model = Android.OS.Build.Model.ToLower();
                var type = Android.OS.Build.Type.ToLower();
                Logger.Log(typeof(AutoStartHelper), @"GetQtyOfBrandIntentsFound Brand:" +
                    brand + @" manufacturer:" +
                    manufacturer + @" model:" +
                    model + @" type:" +
                    type);

                foreach (var intentFromServer in autoStartConfig.AutoStartIntents)
                {
                    if (!intentFromServer.Brand.Equals(@"generic"))
                    {
                        var intent = new Intent();
                        intent.SetComponent(new ComponentName(intentFromServer.Package, intentFromServer.Component));

                        if (IsIntentExists(intent))
                        {
                            count++;
                        }
                    }
                }

                Logger.Log(typeof(AutoStartHelper), string.Format(@"GetQtyOfBrandIntentsFound Brand:{0} manufacturer:{1} model:{2} type:{3} result:{4}", brand, manufacturer, model, type, count));
            }

            return count;
        }

        /// <summary>
        /// To be used when the app has told the user to enable auto-start but the
        /// user was unsuccessful in finding the setting.  Provides a direct method to
        /// launch the app settings.
        /// </summary>
        /// <returns>{@code true} is can launch the app settings otherwise false</returns>
        public static bool LaunchGalveTorAppSettings()
        {
            // Opens this app's detail page first, then the full app list. Returns false only when
            // both StartActivity calls throw. A success also sets LastSuccessfulIntent.
            Logger.Log(typeof(AutoStartHelper), @"LaunchGalveTorAppSettings");

            Activity context = Xamarin.Essentials.Platform.CurrentActivity;

            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));
            if (!TryIntent(intent, false))
            {
                Logger.Log(typeof(AutoStartHelper), string.Format(@"LaunchGalveTorAppSettings failed to launch {0}, falling back...", intent));

                // Fallback to everything
                intent = new Intent(Android.Provider.Settings.ActionManageApplicationsSettings);
                if (!TryIntent(intent, false))
                {
                    Logger.Log(typeof(AutoStartHelper), string.Format(@"LaunchGalveTorAppSettings failed to launch {0} - can't proceed", intent));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Automated evidence that auto-start is working.  Can only be used once the app is made idle
        /// as soon as it launches.  Fall-back is manual entry whereupon the user launches the app twice.
        /// </summary>
        public async static Task AutoSyncStats(ILocalStorageService localStorageService, bool isLaunch, bool isBootComplete)
        {
            // Both flags may be true in one call. The launch step runs first, so a boot time
            // stored below is reported only on a later launch. Any exception, including a stored
            // time that long.Parse rejects, goes to analytics instead of escaping.
            try
            {
                var brand = Build.Brand.ToLower();
                var manufacturer = Build.Manufacturer.ToLower();
                var device = Build.Device.ToLower();
                var model = Build.Model.ToLower();
                var product = Build.Product.ToLower();

                Logger.Log(typeof(AutoStartHelper), string.Format(@"brand:{0} manufacturer:{1} device:{2} model:{3} product:{4} isLaunch:{5} isBootComplete:{6}", brand, manufacturer, device, model, product, isLaunch, isBootComplete));

                // Purpose of this code is to track the time between the first run of the app (adding all
                // components to the device) and the a BOOT_COMPLETED event being received.  It requires
                // communication with the server otherwise we won't know if/when the server has received
                // the requests if there's a delay let's say.  It could be handled so that the server gets
                // two launch requests first, which could be managed by the user pressing the app twice as they
                // would be directed to do if automated auto-launch is not possible.
                //
                // The trouble is that we need to send these messages before the app is idle otherwise the
                // Android system may not be able to start our processes and fire the intents.

                if (isLaunch)
                {
                    SimpleService simpleService = new SimpleService();

                    // See if this is the first launch (since detecting auto-start detection)
                    string launchTimeInMs = localStorageService.getValueAsString(Constants.STORAGE_KEY_FIRST_LAUNCHED_TIME_IN_DOTNET_TICKS_EPOCH_MS_STORED_AS_STRING);
                    // The time is stored only after the server accepts the report. A failed report
                    // is retried on the next launch, and boot events are ignored until one
                    // succeeds.
                    if (launchTimeInMs == null)
                    {
                        // Milliseconds on DateTime's tick scale, not Unix time, e.g. 25,000,000
                        // ticks / 10,000 = 2,500 ms. Both stored times use this scale, so only
                        // their difference means anything.
                        long nowInMs = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

                        int count = await GetQtyOfBrandIntentsFound();
                        Logger.Log(typeof(AutoStartHelper), "Detected first launch since detecting auto-start detection");
                        var response = await simpleService.AutoStartLaunch(brand, manufacturer, device, model, product, count);
                        if (response.Success)
                        {
                            localStorageService.storeString(Constants.STORAGE_KEY_FIRST_LAUNCHED_TIME_IN_DOTNET_TICKS_EPOCH_MS_STORED_AS_STRING, nowInMs.ToString());
                        }
                    }
                    else
                    {
                        // Check if not handled BOOT_COMPLETED
                        var alreadyDetectedAutoStart = localStorageService.getValueAsBoolean(Constants.STORAGE_KEY_HANDLED_FIRST_BOOT_COMPLETED, false).Value;
                        var bootCompletedTime = localStorageService.getValueAsString(Constants.STORAGE_KEY_FIRST_BOOT_COMPLETED_TIME_IN_MS_STORED_AS_STRING);
                        // The handled flag is set only on server success, so the report is sent
                        // once; a failed send is retried on each launch.
                        if (bootCompletedTime != null && !alreadyDetectedAutoStart)
                        {
                            long t1 = long.Parse(launchTimeInMs);
                            long t2 = long.Parse(bootCompletedTime);
                            // Milliseconds from first launch to the recorded boot, e.g. 5,400,000
                            // - 3,600,000 = 1,800,000 ms, which is 30 minutes.
                            long elapsed = t2 - t1;

                            var response = await simpleService.AutoStartBootCompleted(brand, manufacturer, device, model, product, elapsed);

                            Logger.Log(typeof(AutoStartHelper), "Server response received");

                            if (response.Success)
                            {
                                Logger.Log(typeof(AutoStartHelper), "Server success storing boolean");
                                localStorageService.storeBoolean(Constants.STORAGE_KEY_HANDLED_FIRST_BOOT_COMPLETED, true);
                                Logger.Log(typeof(AutoStartHelper), "Boolean stored");
                            }
                            else
                            {
                                Logger.Log(typeof(AutoStartHelper), "Server probably failed reason:" + response.ServiceMessage);
                            }
                        }
                    }
                }

                if (isBootComplete)
                {
                    // This will mean that only the first event will be sent to the server
                    if (localStorageService.getValueAsBoolean(Constants.STORAGE_KEY_HANDLED_FIRST_BOOT_COMPLETED, false).Value)
                    {
                        // There's no point logging against the huge (!) volume of users already
                        // tested and confirmed working.
                        Logger.Log(typeof(AutoStartHelper), "BOOT_COMPLETED - already confirmed auto-start works");
                    }
                    else
                    {
                        // The reason for wanting to see if the ticks are set is that l
                        // ots of tests during development could result in the app only
                        // being installed once, so to code would never store the first ticks time.
                        if (localStorageService.getValueAsString(Constants.STORAGE_KEY_FIRST_LAUNCHED_TIME_IN_DOTNET_TICKS_EPOCH_MS_STORED_AS_STRING) == null)
                        {
                            Logger.Log(typeof(AutoStartHelper), "BOOT_COMPLETED - but ignoring (probably launched due to old app version)");
                        }
                        else
                        {
                            Logger.Log(typeof(AutoStartHelper), "BOOT_COMPLETED - confirmed BOOT_COMPLETED is working on this device, will tell the server on the next start of the app");

                            // We need to store this time so that we can give the server information on the next launch
                            // of the app when it's idle again.

                            long nowInMs = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

                            // Overwritten on every boot until the server confirms, so the reported
                            // time is that of the latest boot before the next launch.
                            localStorageService.storeString(Constants.STORAGE_KEY_FIRST_BOOT_COMPLETED_TIME_IN_MS_STORED_AS_STRING, nowInMs.ToString());
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_GENERAL, typeof(AutoStartHelper), ee, new Dictionary<string, string>
                {
                    { "isLaunch", isLaunch.ToString() },
                    { "isBootComplete", isBootComplete.ToString() }
                });
            }
        }
    }
}
