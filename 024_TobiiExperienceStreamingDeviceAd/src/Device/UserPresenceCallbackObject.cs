/*
 * Forwards user presence callbacks to the ICaller. The status and timestamp are combined into
 * UserPresenceData by ToUserPresenceData inside the deferred call, and the result goes to the
 * supplied callback.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class UserPresenceCallbackObject
    {
        private readonly System.Action<UserPresenceData> _callback;
        private readonly ICaller _caller;

        internal tobii_user_presence_callback_t Callback { get; private set; }

        public UserPresenceCallbackObject(System.Action<UserPresenceData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }
        private void CallbackFn(tobii_user_presence_status_t status, long timestamp_us, System.IntPtr user_data)
        {
            // Status and timestamp arrive by value, so they are captured directly and need no
            // copy.
            _caller.AddCall(() => status.ToUserPresenceData(timestamp_us), _callback);
        }
    }
}
