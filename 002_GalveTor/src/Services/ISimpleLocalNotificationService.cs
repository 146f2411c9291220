/*
 * Declares the shared contract for creating and clearing local reminders singly or as a list,
 * alongside platform hooks for auto-start settings, battery optimisation and stats syncing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalveTor
{
    /// <summary>
    /// Local reminder notifications and the platform's auto-start / battery settings.
    /// </summary>
    public interface ISimpleLocalNotificationService
    {
        Task CreateNotification(NotificationData notification);

        Task CreateNotifications(List<NotificationData> notifications);

        void DeleteNotifications();

        bool IsArrayOfNotificationsSupported();

        Task<int> GetQtyOfBrandIntentsFound();

        void OpenAutoStartSettings(BaseContentPage page);

        void RequestIgnoreBatteryOptimisations();

        /// <summary>
        /// Receives the settings store as an argument rather than holding it.
        /// </summary>
        void AutoSyncStats(ILocalStorageService localStorageService);
    }
}
