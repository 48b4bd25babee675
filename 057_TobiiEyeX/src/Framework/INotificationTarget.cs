namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface for handling notifications.
    /// </summary>
    public interface INotificationTarget
    {
        /// <summary>
        /// Handle the supplied notification.
        /// </summary>
        /// <param name="notification">Notification to handle</param>
        void HandleNotification(INotification notification);
    }

}
