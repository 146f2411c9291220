/*
 * Schedules local reminders as exact wake-up alarms that broadcast to LocalNotificationReceiver.
 * The receiver posts the notification and makes tapping it open MainActivity with the same extras.
 * Each reminder gets an id one above the largest id saved so far, and the ids are kept as a
 * comma-separated list in a separate preferences file so DeleteNotifications can cancel the
 * alarms. That id is also the PendingIntent request code and the notification id. Auto-start and
 * battery requests go to AutoStartHelper or the system settings screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using GalveTor.Droid.Services;
using GalveTor.Services;

namespace GalveTor.Droid
{
    /// <summary>
    /// Local reminders: each one is an alarm that, when it fires, shows a notification whose tap opens
    /// MainActivity with the extras AndroidIntentHelper reads back. The auto-start half is AutoStartHelper.
    /// </summary>
    public class SimpleNotificationServiceAndroid : ISimpleLocalNotificationService
    {
        const string ScheduledIdsKey = "scheduled-notification-ids";

        ISharedPreferences Prefs => Application.Context.GetSharedPreferences("GalveTor.Notifications", FileCreationMode.Private);

        public Task CreateNotification(NotificationData notification)
        {
            var ids = ScheduledIds();
            // With stored ids 1,2,5 the next id is 6. After DeleteNotifications clears the list,
            // numbering restarts at 1.
            int id = ids.Count == 0 ? 1 : ids.Max() + 1;

            var intent = new Intent(Application.Context, typeof(LocalNotificationReceiver));
            // Every extra is a string, including the id and the numeric type, so the receiver
            // parses the id back with int.Parse.
            intent.PutExtra("id", id.ToString());
            intent.PutExtra("title", notification.Title);
            intent.PutExtra("message", notification.Message);
            intent.PutExtra(Constants.NOTIFICATION_KEY_TYPE, ((int)notification.NotificationType).ToString());
            intent.PutExtra(Constants.NOTIFICATION_KEY_VRM, notification.Vdm?.VehicleDetails?.Registration);
            intent.PutExtra(Constants.NOTIFICATION_KEY_ISO_DATE, notification.When.ToString("o"));

            var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            // RtcWakeup takes wall-clock milliseconds since the Unix epoch in UTC, hence the
            // conversion before taking milliseconds.
            long when = new DateTimeOffset(notification.When.ToUniversalTime()).ToUnixTimeMilliseconds();
            // The distinct request code keeps each reminder's PendingIntent separate, so
            // UpdateCurrent does not overwrite an earlier reminder's extras.
            alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, when, PendingIntent.GetBroadcast(Application.Context, id, intent, PendingIntentFlags.UpdateCurrent));

            ids.Add(id);
            // Apply updates the in-memory preferences at once, so the next CreateNotification
            // already sees this id.
            Prefs.Edit().PutString(ScheduledIdsKey, string.Join(",", ids)).Apply();
            Logger.Log(this, $"CreateNotification id:{id} {notification}");
            return Task.CompletedTask;
        }

        public async Task CreateNotifications(List<NotificationData> notifications)
        {
            // Reminders are created one by one because each id depends on the list the previous
            // call saved.
            foreach (var notification in notifications)
                await CreateNotification(notification);
        }

        public void DeleteNotifications()
        {
            var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            foreach (var id in ScheduledIds())
                alarmManager.Cancel(PendingIntent.GetBroadcast(Application.Context, id, new Intent(Application.Context, typeof(LocalNotificationReceiver)), PendingIntentFlags.UpdateCurrent));
            Prefs.Edit().Remove(ScheduledIdsKey).Apply();
        }

        public bool IsArrayOfNotificationsSupported() => false;

        public Task<int> GetQtyOfBrandIntentsFound() => AutoStartHelper.GetQtyOfBrandIntentsFound();

        public void OpenAutoStartSettings(BaseContentPage page) => AutoStartHelper.OpenAutoStartSettings(page);

        public void RequestIgnoreBatteryOptimisations()
        {
            var activity = Xamarin.Essentials.Platform.CurrentActivity;
            var intent = new Intent(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
            intent.SetData(Android.Net.Uri.Parse("package:" + activity.PackageName));
            activity.StartActivity(intent);
        }

        public void AutoSyncStats(ILocalStorageService localStorageService) => AutoStartHelper.AutoSyncStats(localStorageService, true, false);

        /// <summary>
        /// A missing key gives an empty list, since RemoveEmptyEntries drops the blank entry that
        /// splitting an empty string would produce.
        /// </summary>
        List<int> ScheduledIds() =>
            (Prefs.GetString(ScheduledIdsKey, null) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
    }

    /// <summary>
    /// A reminder's alarm fired: show its notification; tapping it opens MainActivity with the reminder's extras.
    /// </summary>
    public class LocalNotificationReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // A missing id extra falls back to 0.
            int id = int.Parse(intent.Extras.GetString("id", "0"));
            var open = new Intent(context, typeof(MainActivity));
            // All alarm extras, including type, registration and ISO date, are passed on for
            // MainActivity to read when the notification is tapped.
            open.PutExtras(intent.Extras);
            var notification = new Notification.Builder(context)
                .SetContentTitle(intent.Extras.GetString("title"))
                .SetContentText(intent.Extras.GetString("message"))
                .SetAutoCancel(true)
                .SetContentIntent(PendingIntent.GetActivity(context, id, open, PendingIntentFlags.UpdateCurrent))
                .Build();
            ((NotificationManager)context.GetSystemService(Context.NotificationService)).Notify(id, notification);
        }
    }
}
