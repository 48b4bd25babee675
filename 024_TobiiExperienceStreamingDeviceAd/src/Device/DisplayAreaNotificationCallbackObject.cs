/*
 * Filters notification callbacks down to display area changes. Each matching notification is
 * copied and handed to the ICaller, paired with a GetDisplayArea conversion and the supplied
 * DisplayArea callback.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class DisplayAreaNotificationCallbackObject
    {
        private readonly System.Action<DisplayArea> _callback;
        private readonly ICaller _caller;

        internal tobii_notifications_callback_t Callback { get; private set; }

        public DisplayAreaNotificationCallbackObject(System.Action<DisplayArea> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }

        private void CallbackFn(ref tobii_notification_t notification, System.IntPtr user_data)
        {
            // Any other notification kind returns here, so no call is added.
            if (!notification.DisplayAreaChanged())
            {
                return;
            }

            // The copy is needed because a ref parameter cannot be captured by the lambda below.
            var notification_copy = notification;

            _caller.AddCall(() => notification_copy.GetDisplayArea(), _callback);
        }
    }
}
