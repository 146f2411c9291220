/*
 * Sends app telemetry to App Center. Events and handled exceptions get shared properties added
 * (source type name, premium flag and network state) and go out through Analytics; exceptions also
 * go through Crashes.TrackError. InitAppCenter starts the SDK, attaches the crash-report handlers
 * and blocks while it checks the previous session. Every public method waits on at least one
 * Task.Run before it returns. HasPremium is shared static state that AddCommonProperties reads
 * each time it tags a payload. Crash reports ask the user for consent with an action sheet and
 * carry the app log as a text attachment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalveTor.Events;
using GalveTor.Services.InternetConnectivity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using GalveTor.Services;
using Xamarin.Forms;
using System;
using System.Text;

namespace GalveTor.Services
{
    public class AnalyticsManager
    {

        /// <summary>
        /// Tag used for the AppCenterLog.Info messages written by the crash-report handlers.
        /// </summary>
        private static readonly string LogTag = "VS";

        /// <summary>
        /// String object passed as the source when the manager logs or raises events for itself;
        /// AddCommonProperties reports its runtime type name, "String", as Source.
        /// </summary>
        private static readonly object _this = "Support";

        /// <summary>
        /// Shared instance, used only by LegacySubmitUXAnalytic.
        /// </summary>
        private static readonly SimpleService simpleService = new SimpleService();

        /// <summary>
        /// AddCommonProperties reports null as "Unknown" and otherwise as "True" or "False".
        /// </summary>
        public static bool? HasPremium = null;

        /**
        * temporary method to allow legacy code to call into the analytics manager
        */
        public static void LegacySubmitUXAnalytic(string analyticName)
        {
            // Each name goes both to SimpleService and to App Center. The App Center event name is
            // picked by a case-sensitive substring test, with "anpr" checked before "confused", so
            // "anpr_confused" becomes "UX ANPR" and a name with neither stays "UX".
            simpleService.SubmitUxAnalytic(analyticName);

            var eventName = "UX";
            if (analyticName.Contains("anpr"))
            {
                eventName = "UX ANPR";
            }
            else if (analyticName.Contains("confused"))
            {
                eventName = "UX Confused";
            }

            // The original name travels as the "Name" property.
            RegisterEvent(_this, eventName, new Dictionary<string, string> { { "Name", analyticName } });

        }

        /// <summary>
        /// Starts App Center with the Analytics and Crashes services, then attaches the
        /// crash-report handlers before checking the previous session.
        /// </summary>
        public static void InitAppCenter(ILocalStorageService localStorageService)
        {
            // Logged before Start, so the value shows whether App Center was already configured
            // when this call began.
            Logger.Log(_this, "InitAppCenter AppCenter.Configured:" + AppCenter.Configured);

            AppCenter.Start(
                    "ios={your-ios-app-secret};android={your-android-app-secret}",
                    typeof(Analytics),
                    typeof(Crashes)
            );

            RegisterCrashListeners();

            // Get information about the previous session.
            Task.Run(async () =>
            {
                // A stored true flag skips the crash check once and resets the flag to false, so
                // the next start checks again. The caller blocks on Wait until this whole check
                // finishes.
                if (localStorageService.getValueAsBoolean(Constants.STORAGE_KEY_PREVENT_CLEAR_LOGS) == true)
                {
                    Logger.Log(_this, "Preventing clearing of logs - recent purchase activity preserved for debugging");
                    localStorageService.storeBoolean(Constants.STORAGE_KEY_PREVENT_CLEAR_LOGS, false);
                }
                else if (!await Crashes.HasCrashedInLastSessionAsync())
                {
                    Logger.Log(_this, "No previous crashes detected");
                }
                else
                {
                    Logger.Log(_this, "Started app and detected crash in last session");
                }
            }).Wait();
        }

        public static void HandleException(string summary, object source, Exception e, Dictionary<string, string> _dictionary = null)
        {
            // Runs the work on a pool thread and blocks the caller until it completes; anything
            // thrown inside surfaces from Wait as an AggregateException.
            Task.Run(() =>
            {
                HandleExceptionInternal(summary, source, e, _dictionary);
            }).Wait();
        }

        public static void RegisterEvent(object source, string eventName)
        {
            RegisterEvent(source, eventName, null);
        }

        /// <summary>
        /// A null dictionary is replaced by a fresh one. A caller's dictionary is changed in place
        /// and keeps the common properties after the call.
        /// </summary>
        public static void RegisterEvent(object source, string eventName, Dictionary<string, string> _dictionary)
        {
            // Logged before AddCommonProperties runs, so the log shows only the caller's
            // parameters, or "null".
            Logger.Log(_this, "Event: '" + eventName + "' params:" + formatDictionary(_dictionary));
            if (_dictionary == null)
            {
                _dictionary = new Dictionary<string, string>();
            }

            AddCommonProperties(source, _dictionary);

            Analytics.TrackEvent(eventName, _dictionary);
        }

        private static void HandleExceptionInternal(string summary, object source, Exception e, Dictionary<string, string> _dictionary)
        {
            // Errors whose message or inner message contains "permission(s) are required" are only
            // logged locally and are never sent to Crashes or Analytics.
            bool reportToAppCenter = true;
            var message = e?.Message;
            var innerMessage = e?.InnerException?.Message;
                
            // Registration from the last VDM held by VelmeVikService, or "unknown" when none is
            // held.
            var lastVdm = VelmeVikService.Instance.LastVdm == null ? "unknown" : VelmeVikService.Instance.LastVdm.VehicleDetails.Registration;

            if ((message != null && message.Contains("permission(s) are required")) ||
                (innerMessage != null && innerMessage.Contains("permission(s) are required")))
            {
                reportToAppCenter = false;
            }

            // Keys the caller already supplied take precedence. Each standard key below is added
            // only if absent, so a caller can override Summary, Exception, InnerException or VDM.
            var dictionary = _dictionary ?? new Dictionary<string, string>();

            AddCommonProperties(source, dictionary);

            if (!dictionary.ContainsKey("Summary"))
            {
                dictionary.Add("Summary", summary);
            }
            if (!dictionary.ContainsKey("Exception"))
            {
                dictionary.Add("Exception", e.Message);
            }
            if (!dictionary.ContainsKey("InnerException"))
            {
                dictionary.Add("InnerException", e.InnerException?.Message);
            }
            if (!dictionary.ContainsKey("VDM"))
            {
                dictionary.Add("VDM", lastVdm);
            }

            Logger.Log(source, "Exception dictionary:" + formatDictionary(dictionary) + " stackTrace:" + e.StackTrace);

            if (reportToAppCenter)
            {
                Crashes.TrackError(e, dictionary);
                // The event name embeds the summary, so each distinct summary shows up in App
                // Center as its own event name.
                Analytics.TrackEvent("Exception - " + summary, dictionary);
            }
        }

        /// <summary>
        /// Adds Source, Premium, Has Network and Network Status only when they are missing,
        /// mutating the given dictionary; the work runs on a pool thread and the caller blocks
        /// until it is done.
        /// </summary>
        private static void AddCommonProperties(object source, Dictionary<string, string> dictionary)
        {
            Task.Run(() =>
            {
                if (!dictionary.ContainsKey("Source"))
                {
                    var sourceName = source.GetType().Name;
                    // A Type passed as the source would otherwise be named "RuntimeType". Instead
                    // it is named by its full name, and the "GalveTor." prefix is then cut, so
                    // typeof(GalveTor.Services.AuthService) becomes "Services.AuthService".
                    if (source is Type)
                    {
                        sourceName = ((Type)source).ToString();
                    }

                    if (sourceName.StartsWith("GalveTor."))
                    {
                        sourceName = sourceName.Substring("GalveTor.".Length);
                    }

                    dictionary.Add("Source", sourceName);
                }

                if (!dictionary.ContainsKey("Premium"))
                {
                    var premiumStatus = HasPremium == null ? "Unknown" : HasPremium.ToString();
                    dictionary.Add("Premium", premiumStatus);
                }

                if (!dictionary.ContainsKey("Has Network"))
                {
                    // "Has Network" is "False" only when the status is NetworkStatus.None.
                    dictionary.Add("Has Network", (NetworkStability.Current.Status != NetworkStatus.None).ToString());
                }

                if (!dictionary.ContainsKey("Network Status"))
                {
                    dictionary.Add("Network Status", NetworkStability.Current.Status.ToString());
                }

            }).Wait();
        }

        /// <summary>
        /// Renders a dictionary for log lines: null gives "null", no entries gives "empty", and
        /// otherwise the result looks like [{'a':'1'},{'b':'2'}].
        /// </summary>
        private static String formatDictionary(Dictionary<string, string> dictionary)
        {
            StringBuilder sb = new StringBuilder();

            if (dictionary == null)
            {
                sb.Append("null");
            }
            else if (dictionary.Count == 0)
            {
                sb.Append("empty");
            }
            else
            {
                sb.Append("[");

                foreach (string key in dictionary.Keys)
                {
                    // After "[" the length is 1, so only entries after the first get a leading
                    // comma.
                    if (sb.Length > 1)
                    {
                        sb.Append(",");
                    }

                    var value = dictionary[key];

                    sb.Append("{'" + key + "':'" + value + "'}");
                }

                sb.Append("]");
            }

            return sb.ToString();
        }


        #region Error Handling
        private static void RegisterCrashListeners()
        {
            // Logs the report's timing and device details, then its stack trace or thread name,
            // before the SDK sends it.
            Crashes.SendingErrorReport += (sender, e) =>
            {
                AppCenterLog.Info(LogTag, "Sending error report");

                Logger.Log(_this, "Sending crash report" + 
                    " AppStartTime:" + e.Report.AppStartTime +
                    " AppErrorTime:" + e.Report.AppErrorTime +
                    " AppBuild:" + e.Report.Device.AppBuild +
                    " AppVersion:" + e.Report.Device.AppVersion + 
                    " CarrierName:" + e.Report.Device.CarrierName +
                    " Model:" + e.Report.Device.Model + 
                    " OemName:" + e.Report.Device.OemName +
                    " OsAPILevel:" + e.Report.Device.OsApiLevel +
                    " OsBuild:" +  e.Report.Device.OsBuild +
                    " OsName:" + e.Report.Device.OsName +
                    " OsVersion:" + e.Report.Device.OsVersion);

                AppCenterLogging(e.Report);
            };

            Crashes.SentErrorReport += (object sender, SentErrorReportEventArgs e) =>
            {
                AppCenterLog.Info(LogTag, "Sent error report");

                // The thank-you alert is shown on the main thread only when a page exists; a
                // failure while showing it is logged, not rethrown.
                var page = GalveTorApp.GetCurrentPage();
                if (page != null)
                { 
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await page.DisplayAlertPopup(
                                "GalveTor",
                                "Crash logs sent - Thank you",
                                "OK");
                        }
                        catch (Exception unknown)
                        {
                            Logger.Log(_this, "Unable to tell the user that the crash logs were sent reason:" + unknown.Message);
                        }
                    });
                }
                else
                {
                    Logger.Log(_this, "Unable to tell the user that the crash logs were sent because no page has been created yet");
                }
            };

            Crashes.FailedToSendErrorReport += (sender, e) =>
            {
                AppCenterLog.Info(LogTag, "Failed to send error report");
                AppCenterLogging(e.Report);
            };

            // Returning true lets every error report through to processing.
            Crashes.ShouldProcessErrorReport += (ErrorReport report) =>
            {
                AppCenterLog.Info(LogTag, "Determining whether to process error report");

                return true;
            };

            // ask the user's permission to send the log
            Crashes.ShouldAwaitUserConfirmation += () =>
            {
                // The handler returns true so the SDK waits for NotifyUserConfirmation. With no
                // current page the report is sent at once; otherwise the user's action-sheet
                // choice decides.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (GalveTorApp.GetCurrentPage() == null)
                    {
                        Logger.Log(_this, "Unable to ask the user whether to send crash log, because there's no UI active - sending anyway otherwise we can't fix");
                        Crashes.NotifyUserConfirmation(UserConfirmation.Send);
                    }
                    else
                    {
                        GalveTorApp.GetCurrentPage().DisplayActionSheet(
                            "Help us to fix issues by sending your crash logs",
                            null,
                            "Don't Send",
                            new string[]
                            {
                                "Send",
                                "Always Send"
                            }
                        ).ContinueWith(
                            (result) =>
                            {
                                // Any answer other than "Send" or "Always Send", including the
                                // "Don't Send" cancel button, stays DontSend.
                                var determinedUserConfirmation = UserConfirmation.DontSend;
                                var resultString = result.Result;

                                if (resultString == "Send")
                                {
                                    determinedUserConfirmation = UserConfirmation.Send;
                                }
                                else if (resultString == "Always Send")
                                {
                                    determinedUserConfirmation = UserConfirmation.AlwaysSend;
                                }

                                Logger.Log(_this, "User selected confirmation option: \"" + resultString + "\"");

                                Crashes.NotifyUserConfirmation(determinedUserConfirmation);
                            }
                        );
                    }
                });

                return true;
            };

            // use the getErrorAttachments to add some text to the logs sent to AppCenter
            Crashes.GetErrorAttachments += (ErrorReport report) =>
            {
                // Blocks the handler until the whole log text is read, then attaches it as
                // logs.txt to each report.
                string logs = null;
                Task.Run(async () =>
                {
                    logs = await Logger.getLogAsString();
                }).Wait();

                return new ErrorAttachmentLog[]
                {
                    ErrorAttachmentLog.AttachmentWithText(logs, "logs.txt")
                };
            };
        }

        /// <summary>
        /// Logs the stack trace when present and stops. Only reports without one fall back to the
        /// Android thread name, and nothing is logged when neither exists.
        /// </summary>
        private static void AppCenterLogging(ErrorReport report)
        {
            if (report.StackTrace != null)
            {
                AppCenterLog.Info(LogTag, report.StackTrace);
                return;
            }
            if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
            }
        }
        #endregion
    }
}
