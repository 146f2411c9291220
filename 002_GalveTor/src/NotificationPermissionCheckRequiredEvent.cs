namespace GalveTor
{
    /// <summary>
    /// Notification permission check required event.
    /// </summary>
    public class NotificationPermissionCheckRequiredEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.NotificationPermissionCheckRequiredEvent"/> class.
        /// </summary>
        public NotificationPermissionCheckRequiredEvent()
        {
        }
    }
}
