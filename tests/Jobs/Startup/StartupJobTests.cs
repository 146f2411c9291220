using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace GalveTor.Tests.Jobs.Startup
{
    // Start-up and background jobs, each run from the program's start as a user drives it.
    public class StartupJobTests
    {
        // Adds LM16KTR to the garage as a user does: search, MOT History tab, tap the registration; the first vehicle
        // brings the reminder-reliability prompt, which the user closes and confirms.
        static readonly string[] AddToGarage = { "type VehicleRegText LM16KTR", "tap SearchButton", "tap MOT History", "tap LM16 KTR" };
        static readonly string[] AddLm16ktr = With(AddToGarage, "tap Close", "tap I Confirm");

        static string[] With(string[] first, params string[] more) { var all = new string[first.Length + more.Length]; first.CopyTo(all, 0); more.CopyTo(all, first.Length); return all; }

        [Fact] // set-up, stored environment, install id, start-up request, auth, push init, boot telemetry, log, analytics
        public void Start_SetsUpAndSynchronisesWithServer()
        {
            using var s = new StartupSession(x => x["VehicleUpdateThresholdSeconds"] = "45");
            var screens = s.Run(new[] { "type VehicleRegText PX21ZTO", "tap SearchButton" });
            Assert.Contains("=== HomePage", screens[0]);
            Assert.Contains("VehicleDetailsPage", screens[2]);                       // the stored base URL reached this server
            Assert.True(Guid.TryParse(s.Stored(Constants.STORAGE_KEY_INSTALL_ID), out _));
            Assert.Equal("1.0.0", s.Stored(Constants.STORAGE_KEY_FOR_APP_VERSION));
            Assert.Contains("\"Pseudo\":true", s.Stored(Constants.STORAGE_KEY_FOR_AUTH_RESPONSE));
            Assert.NotNull(s.Stored(Constants.STORAGE_KEY_FIRST_LAUNCHED_TIME_IN_DOTNET_TICKS_EPOCH_MS_STORED_AS_STRING));
            var log = s.Logcat;
            Assert.Contains("Shove initialised", log);
            Assert.Contains("[AppCenter] Analytics: App Start", log);
            var logFile = File.ReadAllText(Path.Combine(s.Data, "files", "logs", "logs.txt"));
            Assert.Contains("GET url:dev/autostart/launch", logFile);                   // auto-start telemetry sent, base URL redacted
            Assert.DoesNotContain(s.Server.BaseUrl, logFile);
            Assert.True(Directory.Exists(Path.Combine(s.Data, "documents", "vsimagecache")));   // the image cache stays in the app's folder
        }

        [Fact] // a new version replaces the stored one
        public void Start_AfterUpdate_StoresNewVersion()
        {
            using var s = new StartupSession();
            s.Run(Array.Empty<string>(), "--set", Constants.STORAGE_KEY_FOR_APP_VERSION + "=0.9.0");
            Assert.Contains("New app version", s.Logcat);
            Assert.Equal("1.0.0", s.Stored(Constants.STORAGE_KEY_FOR_APP_VERSION));
        }

        [Fact] // kill switch
        public void KillSwitch_BlocksSearch_AndOffersUpdate()
        {
            using var s = new StartupSession(x => { x["MinimumSupportedVersion"] = "9.0.0"; x["NewestVersion"] = "9.1.0"; });
            var screens = s.Run(new[] { "type VehicleRegText LM16KTR", "tap SearchButton", "tap Update" });
            Assert.Contains("no longer supported", screens[2]);
            Assert.Contains("[open] https://play.google.com", screens[3]);
            Assert.DoesNotContain("VehicleDetailsPage", screens[3]);
        }

        [Fact] // new-version notice
        public void NewerVersionOnServer_ShowsNoticeAtStart()
        {
            using var s = new StartupSession(x => x["NewestVersion"] = "1.2.0");
            Assert.Contains("A new version of GalveTor (1.2.0) is available", s.Run(new[] { "screen" })[1]);
        }

        [Fact] // free reminders, stats upload, save on sleep; the next start loads the garage
        public void Garage_SavedOnSleep_LoadedOnNextStart_WithFreeReminders()
        {
            using var s = new StartupSession();
            s.Run(AddLm16ktr);
            var alarms = File.ReadAllText(Path.Combine(s.Data, "alarms.json"));
            Assert.Contains("MOT expires in 5 days", alarms);          // free: one alert 5 days before
            Assert.DoesNotContain("MOT expires in 30 days", alarms);   // the 30/14/7/1/0 set is premium
            Assert.Contains("LM16KTR", File.ReadAllText(Path.Combine(s.Server.StateDir, "db.json")));   // garage summary stats
            var saved = s.Stored(Constants.STORAGE_KEY_FOR_LAST_GARAGE_SAVE_TIME);
            var screens = s.Run(new[] { "home", "open", "tap MyGarageButton" });
            Assert.NotEqual(saved, s.Stored(Constants.STORAGE_KEY_FOR_LAST_GARAGE_SAVE_TIME));
            Assert.Contains("LM16 KTR", screens[3]);
        }

        [Fact] // resume refreshes purchases (billing started lazily, unpaid)
        public void Resume_RefreshesPurchases_Unpaid()
        {
            using var s = new StartupSession();
            s.Run(new[] { "home", "open" });
            var log = s.Logcat;
            Assert.Contains("Starting Google Billing", log);
            var resumed = log.Substring(log.LastIndexOf("OnActivityStopped", StringComparison.Ordinal));
            Assert.Contains("Completed refresh - No Purchase Tokens to refresh", resumed);
        }

        [Fact] // pushes reach the app only after registration; shown by type; an unknown type is ignored
        public void Push_AfterRegistration_ShowsByType_IgnoresUnknownType()
        {
            using var s = new StartupSession();
            var screens = s.Run(With(new[] { "push {\"title\":\"Hi\",\"message\":\"Early\"}" }, With(AddLm16ktr,
                "push {\"title\":\"Hello\",\"message\":\"Plain push\"}", "tap OK",
                "push {\"title\":\"Odd\",\"message\":\"x\",\"type\":\"no-such-type\",\"reg\":\"LM16KTR\"}",
                "push {\"title\":\"MOT result\",\"subtitle\":\"PX21ZTO passed\",\"type\":\"dvsa-mot-update\",\"success\":\"true\",\"reg\":\"PX21ZTO\"}")));
            Assert.Contains("not registered", screens[1]);
            Assert.Contains("alert: Hello — Plain push", screens[8]);
            Assert.DoesNotContain("*** alert", screens[10]);
            Assert.Contains("This vehicle is not currently saved in your garage", screens[11]);
        }

        [Fact]
        public void DeepLink_SearchesItsRegistration()
        {
            using var s = new StartupSession();
            var screen = s.Run(new[] { "intent https://www.motorapp.example/search/PX21ZTO", "tap MOT History" })[2];
            Assert.Contains("PX21 ZTO", screen);
        }

        [Fact] // the MOT reminder's alarm comes due, the user taps its notification
        public void ReminderNotificationTap_OpensReminderPopup()
        {
            using var s = new StartupSession();
            s.Run(AddLm16ktr);
            var file = Path.Combine(s.Data, "alarms.json");
            var alarms = JsonNode.Parse(File.ReadAllText(file)).AsArray();
            alarms[0]["TriggerAtMillis"] = 0;                             // its time has come
            File.WriteAllText(file, alarms.ToJsonString());
            var screen = s.Run(new[] { "screen", "notification" })[2];
            Assert.Contains("=== ReminderPopup", screen);
            Assert.Contains("MOT Reminder", screen);
            Assert.Contains("MOT due in " + (new DateTime(2027, 5, 2) - DateTime.Today).Days + " days on 02 May 2027", screen);

            // A test-format registration (TESTHHMM) gets every reminder at that time today: its breakdown reminder.
            var prefs = Path.Combine(s.Data, "shared_prefs", "GalveTor.json");
            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("LM16KTR", "TEST2359"));
            s.Run(new[] { "home" });                                      // saving the garage schedules them
            alarms = JsonNode.Parse(File.ReadAllText(file)).AsArray();
            foreach (var alarm in alarms)
                if (alarm["Extras"]["notificationType"].ToString() == "103") alarm["TriggerAtMillis"] = 0;
            File.WriteAllText(file, alarms.ToJsonString());
            screen = s.Run(new[] { "screen", "notification" })[2];
            Assert.Contains("Breakdown Reminder", screen);
            Assert.DoesNotContain("Loading...", screen);
        }

        [Fact] // adding a vehicle brings the reminder-reliability prompt, whose buttons open the settings
        public void ReminderReliabilityPrompt_OpensSettings_UntilConfirmed()
        {
            using var s = new StartupSession();
            var screens = s.Run(With(AddToGarage, "tap App Launch Settings", "tap OK", "tap OK", "tap Battery Saving Settings", "tap OK",
                "tap Close", "tap I Confirm", "back", "tap MyGarageButton"));
            Assert.Contains("=== AndroidReminderSettingsPopup", screens[4]);
            Assert.Contains("act=android.settings.APPLICATION_DETAILS_SETTINGS", screens[6]);
            Assert.Contains("act=android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS", screens[9]);
            Assert.Equal("true", s.Stored(Constants.STORAGE_KEY_FOR_BATTERY_SAVINGS_DISCLAIMER_AGREED));
            Assert.Contains("LM16 KTR", screens[13]);
            Assert.DoesNotContain("AndroidReminderSettingsPopup", screens[13]);
        }

        [Fact] // a garage refresh saves with auto backup, which stops at the premium gate (unpaid)
        public void GarageRefresh_Unpaid_MakesNoAutoBackup()
        {
            using var s = new StartupSession();
            s.Run(With(AddLm16ktr, "back", "tap MyGarageButton", "tap PullToRefresh", "tap All Vehicles"));
            Assert.Null(s.Stored(Constants.STORAGE_KEY_FOR_LAST_BACKUP_TIME));
            Assert.DoesNotContain("backups", string.Join("|", Directory.GetDirectories(s.Server.StateDir, "*", SearchOption.AllDirectories)));
        }

        [Fact] // the server revokes premium only for premium tokens; an unpaid app sends none
        public void PremiumRevocation_Unpaid_NothingRevoked()
        {
            using var s = new StartupSession(x => x["RevokePremiumIapReason"] = "Your purchase was refunded");
            s.Run(new[] { "type VehicleRegText LM16KTR", "tap SearchButton" });
            Assert.Null(s.Stored(Constants.STORAGE_KEY_APPSTART_PREM_REVOKED_REASON));
            Assert.DoesNotContain("refunded", s.Logcat);
        }

        [Fact] // the ping fails, so the monitor reports no connection on the vehicle page
        public void NetworkMonitor_FailingPing_ShowsBanner()
        {
            using var s = new StartupSession(x =>
            {
                var t = x["NetworkThresholds"].AsObject();
                t["NetworkMonitorEnabled"] = true; t["ShowBannerEnabled"] = true; t["IntervalMs"] = 300; t["PingUrl"] = "http://127.0.0.1:9/health";
            });
            var screens = s.Run(new[] { "type VehicleRegText LM16KTR", "tap SearchButton", "screen" });
            Assert.Contains("No internet connection", screens[3]);
        }

        [Fact] // after ten uses, scrolling the vehicle page asks for a review
        public void Scroll_AfterTenUses_RequestsReview()
        {
            using var s = new StartupSession();
            var screens = s.Run(new[] { "type VehicleRegText LM16KTR", "tap SearchButton", "scroll" },
                "--set", Constants.STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA + "={\"AppUseTotal\":10}");
            Assert.Contains("in-app review sheet shown", screens[3]);
            Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd"), s.Stored(Constants.STORAGE_KEY_FOR_APP_REVIEW_REQUEST_DATA));
        }

        [Fact]
        public void BackOnHome_ClosesApp()
        {
            using var s = new StartupSession();
            Assert.Contains("(the app has ended)", s.Run(new[] { "back" })[1]);
        }
    }
}
