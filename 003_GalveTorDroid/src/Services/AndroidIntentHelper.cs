/*
 * Sorts an incoming intent into one of two kinds and routes it. An intent carrying the
 * "Shove_HasData" extra is treated as a push notification and passed to the push plugin. Any other
 * intent with a "title" extra is treated as a local notification: its type, vehicle registration
 * and ISO date extras are read and handed to NotificationHelper. Intents matching neither kind are
 * ignored.
 */
using System;
using System.Text;
using Xamarin.Essentials;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Plugin.CrossShovePlugin;
using Plugin.Permissions;
using GalveTor.Services;

namespace GalveTor.Droid.Services
{
    public class AndroidIntentHelper
    {
        public static void HandleIntentReceived(Intent intent)
        {
            Logger.Log(typeof(AndroidIntentHelper), "HandleIntentReceived invoked");

            //Check if intent was a Plugin.CrossShovePlugin push notification
            if (isShovePush(intent))
            {
                Logger.Log(typeof(AndroidIntentHelper), $"HandleIntentReceived detected push");
                // The title and message are read here only for logging; the plugin reads the
                // intent itself.
                var title = intent.Extras.GetString("title", "No Title");
                var message = intent.Extras.GetString("message", "No Message");
                Logger.Log(typeof(AndroidIntentHelper), $"HandleIntentReceived with potential push notification title:{title} message:{message}");
                var plugin = (ShovePluginImplementation)CrossShovePlugin.Current;
                // The push check runs first, so a push intent that also has a "title" extra is not
                // treated as a local notification.
                plugin.OnNewIntent(Xamarin.Essentials.Platform.CurrentActivity, intent);
            }
            else if (isLocalNotification(intent)) //local notifications are payload feed back in this way
            {
                Logger.Log(typeof(AndroidIntentHelper), $"HandleIntentReceived detected local");
                var ntObj = intent.Extras.GetString(Constants.NOTIFICATION_KEY_TYPE);
                Logger.Log(typeof(AndroidIntentHelper), $"HandleIntentReceived detected type:{ntObj}");

                // The type extra must be a decimal integer matching a NotificationTypeEnum value;
                // an intent whose type extra is missing or not numeric is ignored.
                if (!Int32.TryParse(ntObj, out var ntValue))
                {
                    Logger.Log(typeof(AndroidIntentHelper), $"HandleIntentReceived ignored intent with unreadable type:{ntObj}");
                    return;
                }
                // For example "2" parses to 2, which is cast straight to the enum with no check
                // that the value is defined.
                var type = (NotificationTypeEnum)ntValue;
                Logger.Log(typeof(AndroidIntentHelper), $"HandleIntentReceived with notification type:{type}");

                var title = intent.Extras.GetString("title", "No Title");
                var message = intent.Extras.GetString("message", "No Message");

                var vrm = intent.Extras.GetString(Constants.NOTIFICATION_KEY_VRM);
                var isoDate = intent.Extras.GetString(Constants.NOTIFICATION_KEY_ISO_DATE);
                Logger.Log(typeof(AndroidIntentHelper), $"HandleIntentReceived with additional extras vrm:{vrm} type:{type} date:{isoDate}");
                NotificationHelper.HandleLocalNotification(title, message, vrm, type, isoDate);
            }
        }

        public static bool isShovePush(Intent intent)
        {
            if (intent == null || intent.Extras == null) { return false; }
            // Only the presence of the marker matters; any non-null string value counts, even an
            // empty one.
            bool isShove = null != intent.Extras.GetString("Shove_HasData");
            return isShove;
        }

        public static bool isLocalNotification(Intent intent)
        {
            if (intent == null || intent.Extras == null) { return false; }
            try
            {
                // Any intent that has a "title" string extra is treated as local, so this check
                // depends on running after isShovePush.
                bool isLocal = null != intent.Extras.GetString("title");
                return isLocal;
            }
            catch (Exception e)
            {
                Logger.Log(typeof(AndroidIntentHelper), $"isLocalNotification error {e.Message} - assumed not a local notification");
                // Any failure while reading extras is treated as "not local", so the intent is
                // ignored instead of throwing.
                return false;
            }
        }
    }
}
