/*
 * Adapts a native notification callback to the managed NotificationCallback. The raw uint is cast
 * to the Notification enum, and the user-data pointer is dropped.
 */
namespace Tobii.Gaze.Core.Internal
{
    internal sealed class NotificationWrapper
    {
        private readonly NotificationCallback _callback;

        public NotificationWrapper(NotificationCallback callback)
        {
            _callback = callback;
            // The property starts as null, so `+=` here leaves Callback holding only
            // OnNotification.
            Callback += OnNotification;
        }

        public InternalNotificationCallback Callback { get; private set; }

        private void OnNotification(uint notification, System.IntPtr userData)
        {
            // The cast does not validate the value, so a number with no matching Notification
            // member is passed through as it is.
            _callback((Notification)notification);
        }
    }
}
