/*
 * Wires the Shove push plugin into the app and routes what it delivers. InitialiseShove picks a
 * push server from the stored API base URL, then registers callbacks: plain pushes become an alert
 * on the current page, local notifications with data go to NotificationHelper, and remote data
 * pushes go through HandlePushDataEventArgs. That handler drops a repeat of the last summary
 * within five seconds, then acts on the 'type' value, either storing a quick-quote result or
 * raising a local MOT notification. Quick-quote results are kept as one JSON list in local
 * storage, one entry per registration, and reads and writes of that list share one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ninject;
using PubSub;
using Plugin.CrossShovePlugin;
using Plugin.CrossShovePlugin.Events;
using GalveTor.Models.VDM.VehicleChecks;
using Xamarin.Forms;
using static Plugin.CrossShovePlugin.CrossShovePlugin;
namespace GalveTor.Services
{

  /// <summary>
  /// See https://www.shoveserver.com/sdk/cross-platform/xamarin-integration-guide/#method
  /// </summary>
  public class PushManager
  {
        /// <summary>
        /// Default PubSub hub, used to tell an open quote or vehicle details page that a new
        /// quick-quote result has been stored.
        /// </summary>
        private static readonly Hub hub = Hub.Default;
        /// <summary>
        /// Guards the read-modify-write of the stored quick-quote list; C# locks are re-entrant, so
        /// StoreConfusedEvent can hold it while GetConfusedPushEvents takes it again on the same
        /// thread.
        /// </summary>
        private static Object confusedStorageMutex = new object();

    /// <summary>
    /// Called when system is starting and need to initialise push notifications
    /// </summary>
    /// <param name="optionalPlatformContextDelegate">used for supplying the platform specific context</param>
    public static void InitialiseShove(OptionalPlatformContextDelegate optionalPlatformContextDelegate)
    {
      // Resolved before Init so the plugin talks to the push server that pairs with the API the
      // app is configured for.
      string serverRootBaseUrl = GetShoveUrlCompatibleWithGalveTorServerBaseUrl();

      // Arguments are positional: logger, platform context, no universal registration, server URL,
      // then handlers for plain pushes, data pushes, token refresh, permission changes and device
      // id replies, in that order.
      CrossShovePlugin.Current.Init("YOUR_SHOVE_APPLICATION_ID", false,
        msg => Logger.Log(_this, msg), // return debug messages to caller
        optionalPlatformContextDelegate, // we need to be able to supply platform specific App.xaml.cs context
        null, // No longer support universal registration
        serverRootBaseUrl,
        (sender, e) => {                                                      // PUSH ARRIVED WITHOUT CUSTOM DATA
          Logger.Log(_this, "Shove received push with Title:'" + e.Title + "' Message:'" + e.Message + "'");
          // A plain push carries nothing to act on, so it is only shown as an alert, or just
          // logged if no page is up.
          DisplayPushMessage(e.Title, e.Message);
        },
        (sender, e) => {                                                    // PUSH ARRIVED WITH CUSTOM DATA
          Logger.Log(_this, "Shove received push with DATA title:'" + e.Title + "' Message:'" + e.Message + "' IsLocal:" + e.IsLocalNotification);

          // Locally scheduled notifications carry their own keys and go straight to
          // NotificationHelper; the return keeps them out of the remote-push handling.
          if (e.IsLocalNotification) {
            Dictionary<string, string> customData = e.CustomData;
            string vrm = null;
            string isoDate = null;
            // Each key is optional: a missing one leaves null or NotSet, which
            // HandleLocalNotification receives as it is.
            NotificationTypeEnum notificationType = NotificationTypeEnum.NotSet;
            if (customData.ContainsKey(Constants.NOTIFICATION_KEY_VRM)) {
              vrm = customData[Constants.NOTIFICATION_KEY_VRM];
            }
            if (customData.ContainsKey(Constants.NOTIFICATION_KEY_ISO_DATE)) {
              isoDate = customData[Constants.NOTIFICATION_KEY_ISO_DATE];
            }
            if (customData.ContainsKey(Constants.NOTIFICATION_KEY_TYPE)) {
              // The type is held as the enum's integer value in text, e.g. "3" becomes
              // (NotificationTypeEnum)3.
              notificationType = (NotificationTypeEnum)int.Parse(customData[Constants.NOTIFICATION_KEY_TYPE]);
            }
            NotificationHelper.HandleLocalNotification(e.Title, e.Message, vrm, notificationType, isoDate);
            return;
          }

          HandlePushDataEventArgs(e);
        },
        (sender, e) => Logger.Log(_this, "Shove shoveNativePushTokenRefreshed detected native push token refreshed"), // shoveNativePushTokenRefreshed
               (sender, e) => Logger.Log(_this, "Shove permission changed:'" + e.ToString() + "'"), // Permission changed from Shove
               (sender, e) => Logger.Log(_this, "Shove server has replied with deviceId '"+ e?.DeviceId + "'")); // from Shove to give phone's device id
    }

    /// <summary>
    /// Maps the stored API base URL to a push server: a URL containing the dev IP uses that IP on
    /// port 7071 over http, an exact match on the UAT URL uses the UAT endpoint, and anything else,
    /// including the live default when nothing is stored, uses the production endpoint.
    /// </summary>
    public static string GetShoveUrlCompatibleWithGalveTorServerBaseUrl()
      {
        // Make sure that we are using the correct shove server depending on which VS server we are using
        var storageService = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();
        string baseUrl = storageService.getValueAsString(Constants.STORAGE_KEY_FOR_BASE_URL, Constants.DEFAULT_LIVE_URL);
        string shoveUrl;
        if (baseUrl.Contains(Constants.DEFAULT_DEV_IP))
        {
          shoveUrl = "http://" + Constants.DEFAULT_DEV_IP + ":7071/api";
        }
        else if (baseUrl.Equals(Constants.UAT_BASE_URL))
        {
          shoveUrl = "https://func-shove-uat.azurewebsites.net/api";
        }
        else
        {
          shoveUrl = "https://api.shoveserver.com/api";
        }
        return shoveUrl;
      }

    public static void HandlePushDataEventArgs(PushDataEventArgs e)
    {
      // The summary holds every custom key and value, so it also serves as the identity used to
      // spot repeated deliveries below.
      string reportingResult = "HandlePushNotificationReceived Title:" + e.Title + " Message: " + e.Message + " e:" + e.ToString() + " custom data...";
      bool success = false;
      string type = "unknown";
      string id = null;
      string reg = null;
      if (e.CustomData != null)
      {
        reportingResult += "\n\tCustom data:\n";
        foreach (string key in e.CustomData.Keys)
        {
          reportingResult += "\t\t" + key + " : " + e.CustomData[key] + "\n";

          if ("success".Equals(key))
          {
            // A 'success' value that doesn't parse as a boolean leaves success false; keys not
            // listed here appear only in the summary.
            Boolean.TryParse(e.CustomData[key], out success);

          }
          else if ("type".Equals(key))
          {
            type = e.CustomData[key];
          }
          else if ("id".Equals(key))
          {
            id = e.CustomData[key];
          }
          else if ("reg".Equals(key))
          {
            reg = e.CustomData[key];
          }
          else if ("subtitle".Equals(key) && e.SubTitle == null)
          {
            // A subtitle from the data is used only when the push had none; the MOT branch passes
            // SubTitle on as the message.
            e.SubTitle = e.CustomData[key];
          }
        }
      }

      // lastPushDateTime starts one minute back, so the first push is never inside the five-second
      // window.
      var diffInSeconds = (int)(DateTime.UtcNow - lastPushDateTime).TotalSeconds;
      // Same summary within five seconds counts as a duplicate: an identical push 3 seconds after
      // the last handled one is ignored, one 6 seconds after is handled again.
      if (lastPushSummary != null && reportingResult.Equals(lastPushSummary) && diffInSeconds < 5)
      {
        Logger.Log(_this, reportingResult + " - ignored (same as last summary)");
        return; // ignore same message
      }
      Logger.Log(_this, reportingResult);
      // Updated only for handled pushes, so ignored duplicates don't move the window forward.
      lastPushSummary = reportingResult;
      lastPushDateTime = DateTime.UtcNow;

      // Consider updating the quick quote
      if ("confused-quickquote".Equals(type))
      {
        if (success) // Write to local storage so we can push display values
        {
          ConfusedPushEvent pushEvent = new ConfusedPushEvent(success, reg, id, e.Title, e.Message);
          // Stored first so a page opened later can still find this result by registration; it
          // replaces any earlier entry for the same reg.
          StoreConfusedEvent(pushEvent);
          Logger.Log(_this, "Sending push event due to success");
          var currentPage = GalveTorApp.GetCurrentPage();
          if (currentPage is InsuranceQuotePage || currentPage is VehicleDetailsPage) // if we are on this page
          {
            hub.Publish<ConfusedPushEvent>(pushEvent); // tell it to read the stored values
            // Returning skips the alert, since the open page shows the result itself.
            return;
          }
        }
        // Reached for failures, or for successes while neither quote page is open.
        if (e.CustomData.Keys.Count > 0) // Not shown on a quote page - tell the user the outcome
        {
          string successOrFailed = success ? "is ready" : "failed";
          DisplayPushMessage("GalveTor", "Quick Quote for " + reg + " " + successOrFailed);
        }
        else if(e.Title != null)
        {
          DisplayPushMessage(e.Title, e.Message);
        }
      }
      else if ("dvsa-mot-update".Equals(type))
      {
        // A success maps to 400, otherwise 401; the registration and subtitle feed the local
        // notification, with no ISO date.
        NotificationTypeEnum notificationType = (NotificationTypeEnum)(success ? 400 : 401);
        NotificationHelper.HandleLocalNotification(e.Title, e.SubTitle, reg, notificationType, null);

      }
    }

    /// <summary>
    /// With no current page it only logs; otherwise the alert is queued on the main thread, and a
    /// null title falls back to "Notification".
    /// </summary>
    public static void DisplayPushMessage(string title, string message)
    {
      var page = GalveTorApp.GetCurrentPage();
      if (page != null)
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          try
          {
            page.DisplayAlert(title ?? "Notification", message, "OK");
          }
          catch (Exception e)
          {
            Logger.Log(_this, "Unable to display push notification due to exception title:" + title + " message:" + message + " exception:" + e.Message);
            // Failures go to analytics along with the title and message that could not be shown.
            AnalyticsManager.HandleException(Constants.EXCEPTION_GENERAL, _this, e, new Dictionary<string, string>() { { "title", title }, { "message", message } });
          }
        });
      }
      else
      {
        Logger.Log(_this, "Unable to display push notification due to no page displayed" + " title:" + title + " message:" + message);
      }
    }

    internal static async Task<bool> HasPushPermission()
    {
      NotificationPermissionEnum permission = await CrossShovePlugin.Current.HasPushPermission();
      Logger.Log(_this, string.Format("HashPushPermission:{0}", permission));
      // Only GRANTED counts; any other permission state returns false.
      return NotificationPermissionEnum.GRANTED.Equals(permission);
    }

    public static string getPushToken()
    {
      // The push token handed out is the device id the plugin holds.
      return CrossShovePlugin.GetDeviceId();
    }

    /// <summary>
    /// Store the response to the request to confused.com so this information can be displayed to the user on the result page
    /// </summary>
    /// <param name="confusedEvent"></param>
    public static void StoreConfusedEvent(ConfusedPushEvent confusedEvent)
    {
      var storageService = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();
      // Read, replace and write happen under one lock so two results arriving together can't drop
      // each other's entries.
      lock (confusedStorageMutex)
      {
        // Update with existing quickquotes
        List<ConfusedPushEvent> existingEvents = GetConfusedPushEvents(storageService);

        // Remove existing of this VRM
        existingEvents.RemoveAll(obj => object.Equals(obj.Reg, confusedEvent.Reg));

        // Add the new event
        existingEvents.Add(confusedEvent);

        // Serialize back to the store
        string json = JsonConvert.SerializeObject(existingEvents);
        // The whole list is rewritten as JSON under a single storage key.
        storageService.storeString(Constants.STORAGE_KEY_FOR_CONFUSED_PUSH_EVENTS, json);
      }
    }

    /// <summary>
    /// Removes every stored entry for reg and writes the rest back; a reg with no entry still
    /// causes an unchanged rewrite.
    /// </summary>
    public static void RemoveConfusedPushEvent(ILocalStorageService storageService, string reg)
    {
      lock (confusedStorageMutex)
      {
        List<ConfusedPushEvent> existingEvents = GetConfusedPushEvents(storageService);

        // Remove existing of this VRM
        existingEvents.RemoveAll(obj => object.Equals(obj.Reg, reg));
        string json = JsonConvert.SerializeObject(existingEvents);
        storageService.storeString(Constants.STORAGE_KEY_FOR_CONFUSED_PUSH_EVENTS, json);
      }
    }

    /// <summary>
    /// Returns an empty list when nothing or an empty string is stored, so callers can always
    /// search or add to the result.
    /// </summary>
    public static List<ConfusedPushEvent> GetConfusedPushEvents(ILocalStorageService storageService)
    {
      string existingEventsJson = null;
      // Only the storage read is locked; parsing happens outside it on a local copy.
      lock (confusedStorageMutex)
      {
        existingEventsJson = storageService.getValueAsString(Constants.STORAGE_KEY_FOR_CONFUSED_PUSH_EVENTS, null);
      }
      // Deserialize from storage
      List<ConfusedPushEvent> existingEvents = new List<ConfusedPushEvent>();
      if (existingEventsJson != null && existingEventsJson.Length > 0)
      {
        existingEvents = JsonConvert.DeserializeObject<List<ConfusedPushEvent>>(existingEventsJson);
      }

      return existingEvents;
    }

    public static ConfusedPushEvent GetConfusedPushEvent(ILocalStorageService storageService, string vrm)
    {
      // A null vrm returns null without touching storage.
      if (vrm == null)
      {
        return null;
      }
      lock (confusedStorageMutex)
      {
        // Match is by string Equals on Reg, so case and spacing must match what was stored; the
        // first match is returned.
        return GetConfusedPushEvents(storageService).FirstOrDefault(obj => vrm.Equals(obj.Reg));
      }
    }

    /// <summary>
    /// Passed to Logger and analytics as the source for this static class.
    /// </summary>
    static object _this = typeof(PushManager);

    #region private data
    static DateTime lastPushDateTime = DateTime.UtcNow.AddMinutes(-1);
    /// <summary>
    /// Summary of the last handled push; null until the first one.
    /// </summary>
    static String lastPushSummary = null;
    #endregion
  }
}
