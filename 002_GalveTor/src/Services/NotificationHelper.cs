/*
 * Turns app-launch URIs and incoming notifications into on-screen actions.
 * HandleAppLaunchedWithUri pulls a vehicle registration out of the URI and passes it to
 * HandleLocalNotification. HandleLocalNotification runs on a background task. It polls until the
 * static GalveTorApp flags show the page is set and the garage is loaded, shows a spinner, waits
 * one second, then hands the UI work to the main thread. There, a missing vrm gives a plain alert,
 * and deep links and smart banners pop to the home page and run a search. A vrm that isn't in the
 * garage may offer a view for DVSA updates. A saved vehicle gets a reminder or MOT popup chosen by
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalveTor.Popups;
using Xamarin.Forms;

namespace GalveTor.Services
{
    public class NotificationHelper
    {
        /// <summary>
        /// Holds the type object itself; it is used as the source argument for logging and
        /// analytics in the DVSA update path.
        /// </summary>
        private static object _this = typeof(NotificationHelper);
        
        public static void HandleAppLaunchedWithUri(Uri uri, NotificationTypeEnum notificationType)
        {

            Logger.Log(typeof(NotificationHelper), $"HandleAppLaunchedWithUri invoked as notificationType{notificationType}");

            // AbsolutePath excludes the query, while ToString keeps it, so a "reg=" parameter can
            // only be found in urlString.
            string urlAbsolutePath = uri.AbsolutePath;
            string urlString = uri.ToString();
            string linkedVehicleReg = null;

            if (urlString.Contains("reg="))
            {
                linkedVehicleReg = urlString.Substring((urlString.IndexOf("reg=") + "reg=".Length));

            }
            else
            {

                //make sure we have a valid looking string and it's for a vehicle
                if ((urlAbsolutePath == null) || (urlAbsolutePath.LastIndexOf("/") == -1))
                {
                    Logger.Log(typeof(NotificationHelper), "HandleAppLaunchedWithUri Skipping urlString:'" + urlAbsolutePath + "' - looks invalid");
                    return;
                }

                if (urlAbsolutePath.LastIndexOf("search/") == -1)
                {
                    Logger.Log(typeof(NotificationHelper), "HandleAppLaunchedWithUri Skipping urlString:'" + urlAbsolutePath + "' - no search/ entry (or empty)");
                    return;
                }

                // Takes everything after the first "search/" and upper-cases it. For path
                // "/search/ab12cde/details" this gives "AB12CDE/DETAILS", and the '/' split below
                // reduces it to "AB12CDE".
                linkedVehicleReg = urlAbsolutePath.Substring((urlAbsolutePath.IndexOf("search/") + "search/".Length)).ToUpper();

            }

            // These three splits keep only the text before the first '/', '?' or '&', so trailing
            // path parts or further parameters are dropped. A registration with none of these
            // characters passes through unchanged.
            linkedVehicleReg = linkedVehicleReg.Split('/')[0];
            linkedVehicleReg = linkedVehicleReg.Split('?')[0];
            linkedVehicleReg = linkedVehicleReg.Split('&')[0];
            

            // Deep links carry no date, so the notification is handled without one.
            string dateIsoStr = null;

            Logger.Log(typeof(NotificationHelper), $"HandleAppLaunchedWithUri delegating to NotificationHelper");

            // linkedVehicleReg is never null at this point, because Substring and Split always
            // return strings, so the no-vrm alert path in HandleLocalNotification is not taken.
            // The multi-line message carries diagnostic details of the URI.
            HandleLocalNotification("GalveTor",
                                    $"Deep Link\n\nvrm:{linkedVehicleReg}\npathAndQuery:{uri.PathAndQuery}\nabsolutePath:{uri.AbsolutePath}\nraw:{uri.OriginalString}",
                                    linkedVehicleReg,
                                    notificationType,
                                    dateIsoStr);
            Logger.Log(typeof(NotificationHelper), $"HandleAppLaunchedWithUri done");
        }


        /// <summary>
        /// Returns at once; all work happens on a thread-pool task that the caller does not wait
        /// for. The order is: wait for readiness, show the spinner, wait one second, then dispatch
        /// on the main thread by vrm, garage match and type.
        /// </summary>
        public static void HandleLocalNotification(string title, string message, string vrm, NotificationTypeEnum type, string dateIsoStr)
        {

            Logger.Log(typeof(NotificationHelper), "HandleLocalNotification title:" + title + " message:" + message + " vrm:" + vrm + " received");

            Task.Run(async () =>
            {

                // Polls every 500 ms with no upper limit, so a notification that arrives during
                // start-up is held until both the app page and the garage are ready.
                while (!(GalveTorApp.IsAppPageSet && GalveTorApp.IsGarageLoaded))
                {
                    Logger.Log(typeof(NotificationHelper), $"HandleLocalNotification not ready - IsAppPageSet:{GalveTorApp.IsAppPageSet}\nAppIsVisible:{GalveTorApp.IsAppVisible}\nIsGarageLoaded:{GalveTorApp.IsGarageLoaded}\n\nVRM:{vrm}\nType:{type}\nDate:{dateIsoStr}\n\nOriginal Message:{message} waiting 500ms");
                    await Task.Delay(500);
                }

                Logger.Log(typeof(NotificationHelper), "HandleLocalNotification now ready");

                // The spinner goes up before the one-second pause. Each branch below, other than
                // the deep-link and smart-banner search, publishes a matching dismissSpinner.
                GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Loading...", -1));

                Logger.Log(typeof(NotificationHelper), "HandleLocalNotification ready, waiting 1s to stabilise");

                await Task.Run(async () =>
                {
                    // ContinueWith runs this body on a thread-pool thread after the delay, which
                    // is why every UI call inside is wrapped in Device.BeginInvokeOnMainThread.
                    await Task.Delay(1000).ContinueWith(t =>
                    {

                        //if this isn't aimed at a vehicle we don't have the vrm so just display the message to the user as we can't push it somewhere
                        if (vrm == null)
                        {
                            Logger.Log(typeof(NotificationHelper), "HandleLocalNotification - vrm is null");

                            // The spinner is dismissed before the empty-content check, so it comes
                            // down even when nothing is shown.
                            GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                            // The method returns only when both title and message are null or
                            // empty. An empty title with a message still produces an alert.
                            if ((title == null) || (title.Length == 0))
                            {
                                if ((message == null) || (message.Length == 0))
                                {
                                    Logger.Log(typeof(NotificationHelper), "HandleLocalNotification ignoring null/empty title:" + title + " message:" + message);
                                    return;
                                }
                            }

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                Logger.Log(typeof(NotificationHelper), "HandleLocalNotification display old style of local notification (no vrm in extras) title:" + title + " message:" + message);

                                await GalveTorApp.GetCurrentPage().DisplayAlert(title, message, "OK");
                            });
                        }
                        else
                        {
                            //we received a VRM so we can the user to that vehicle on the Home Tab - we do not display the message as we assume it is a SmartBanner aimed at VRM1Of2
                            Device.BeginInvokeOnMainThread(async () =>
                            {

                                // Built here only to be written to the log when a garage entry
                                // matches.
                                string debug = $"IsAppPageSet:{GalveTorApp.IsAppPageSet}\nAppIsVisible:{GalveTorApp.IsAppVisible}\nIsGarageLoaded:{GalveTorApp.IsGarageLoaded}\n\nVRM:{vrm}\nType:{type}\nDate:{dateIsoStr}\n\nOriginal Message:{message}";

                                // Looks up the vehicle saved in the garage for this vrm; null
                                // means the vehicle is not saved, which decides the branches
                                // below.
                                VelmeVikModel localVdm = VelmeVikService.Instance.GetVdm(vrm);

                                // Deep links and smart banners are checked before the garage
                                // result, so they always lead to a search whether or not the
                                // vehicle is saved.
                                if ((type.Equals(NotificationTypeEnum.DeepLink)) || (type.Equals(NotificationTypeEnum.SmartBanner)))
                                {
                                    Logger.Log(typeof(NotificationHelper), "HandleLocalNotification - detected DeepLink or SmartBanner, popping to home page");

                                    // Popping first makes the home page current before its
                                    // registration is set and its search is started. The two steps
                                    // after it depend on that order.
                                    await GalveTorApp.PopToHomePage();

                                    Logger.Log(typeof(NotificationHelper), "HandleLocalNotification - setting VRM " + vrm);

                                    GalveTorApp.homePage.UnformattedVehicleReg = vrm;

                                    Logger.Log(typeof(NotificationHelper), "HandleLocalNotification - initiating a search");

                                    GalveTorApp.homePage.SearchButtonClicked(null, null, true);

                                    Logger.Log(typeof(NotificationHelper), "HandleLocalNotification - done");
                                    return;
                                }
                                else if (localVdm == null)
                                {

                                    //only display the getVehicleUpdated message if we might have been the ones who registered as such
                                    if ((type.Equals(NotificationTypeEnum.DvsaVehicleUpdatedPass)) || (type.Equals(NotificationTypeEnum.DvsaVehicleUpdatedFail)))
                                    {

                                        // Captured once so that the null check and the later popup
                                        // call use the same page.
                                        BaseContentPage currentPage = GalveTorApp.GetCurrentPage();

                                        if (currentPage != null)
                                        {
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {

                                                try
                                                {
                                                    // DisplayAlertPopup resolves to true when "View
                                                    // Details" is tapped, which leads to the same
                                                    // pop-to-home, set registration and search sequence
                                                    // used for deep links.
                                                    if (await currentPage.DisplayAlertPopup("MOT Update", title + ".\n\nThis vehicle is not currently saved in your garage.  Please tap below to view the vehicle details.", "View Details", "Cancel"))
                                                    {
                                                        await GalveTorApp.PopToHomePage();

                                                        GalveTorApp.homePage.UnformattedVehicleReg = vrm;

                                                        GalveTorApp.homePage.SearchButtonClicked(null, null, true);
                                                    }

                                                }
                                                catch (Exception e)
                                                {
                                                    // A failure while showing the popup or navigating
                                                    // dismisses the spinner and reports to analytics
                                                    // instead of propagating out of the main-thread
                                                    // action.
                                                    GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                                                    Logger.Log(_this, "Unable to display push notification due to exception title:" + title + " message:" + message + " exception:" + e.Message);

                                                    AnalyticsManager.HandleException(Constants.EXCEPTION_GENERAL, _this, e, new Dictionary<string, string> { { "title", title }, { "message", message } });

                                                    return;
                                                }
                                            });
                                        }
                                        else //happens on app open fresh for some reason!
                                        {
                                            Logger.Log(_this, "Unable to display push notification due to no page displayed title:" + title + " message:" + message);
                                        }

                                        //track event differently so we can distinguish from other notifications (no need for title & message)
                                        AnalyticsManager.RegisterEvent(typeof(PushManager), Constants.ANALYTIC_EVENT_DVSA_VEHICLE_UPDATED_NOTIFICATION, new Dictionary<string, string> { { "HasVrm", "false" } });

                                    }
                                    else
                                    {
                                        Logger.Log(typeof(NotificationHelper), "HandleLocalNotification *** No match in the garage *** - Ignoring as it's likely an orphaned notification");
                                    }

                                    // Runs for both the DVSA and the ignored cases, possibly while
                                    // the queued popup is still on screen.
                                    GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));
                                    return;
                                }


                                Logger.Log(typeof(NotificationHelper), "HandleLocalNotification display new style of local notification - matched an entry in the garage debug:" + debug);

                                GalveTorApp.GetCurrentPage().hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner, "", -1));

                                // Reached only when the vehicle is saved in the garage. Reminder
                                // types get a ReminderPopup with the full details and the saved
                                // vehicle. The three MOT-due types get an MOTNotificationPopup
                                // built from the title alone. Any other type shows nothing.
                                switch (type)
                                {

                                    case NotificationTypeEnum.SmartBanner:
                                    case NotificationTypeEnum.MotDue:
                                    case NotificationTypeEnum.ServiceDueMiles:
                                    case NotificationTypeEnum.ServiceDueDate:
                                    case NotificationTypeEnum.CoDoesDue:
                                    case NotificationTypeEnum.ReminderMotFailure:
                                    case NotificationTypeEnum.RoadTaxDue:
                                    case NotificationTypeEnum.InsuranceDue:
                                    case NotificationTypeEnum.ReminderForBreakdown:
                                    case NotificationTypeEnum.ReminderForCambelt:
                                    case NotificationTypeEnum.ReminderForWarranty:
                                    case NotificationTypeEnum.ReminderForCustom:
                                    case NotificationTypeEnum.ReminderForCustom1:
                                    case NotificationTypeEnum.ReminderForCustom2:
                                    case NotificationTypeEnum.ReminderForCustom3:
                                    case NotificationTypeEnum.ReminderForCustom4:
                                    case NotificationTypeEnum.ReminderForCustom5:
                                    case NotificationTypeEnum.ReminderForCustom6:
                                    case NotificationTypeEnum.ReminderForCustom7:
                                    case NotificationTypeEnum.ReminderForCustom8:
                                        ReminderPopup ReminderPopup = new ReminderPopup(title, message, vrm, type, dateIsoStr, localVdm);

                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            // The second argument false pushes the popup without
                                            // animation.
                                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(ReminderPopup,false);
                                        });
                                        break;
                                    case NotificationTypeEnum.MotDueSoon:
                                    case NotificationTypeEnum.MotDueToday:
                                    case NotificationTypeEnum.MotDueSooner:
                                        MOTNotificationPopup MOTNotification = new MOTNotificationPopup(title, type, localVdm);
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(MOTNotification,false);
                                        });
                                        break;
                               
                                    default: //ignore - generic notification (not persisted in storage so no point in displaying ato user)
                                        break;
                                }
                            });
                        }
                    });
                });
            });
        }

    }
}
