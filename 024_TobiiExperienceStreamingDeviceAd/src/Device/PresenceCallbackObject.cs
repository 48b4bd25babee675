/*
 * Forwards presence callbacks: each struct is copied and handed to the ICaller with a
 * ToPresenceData conversion whose result goes to the supplied callback.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class PresenceCallbackObject
    {
        private readonly System.Action<PresenceData> _callback;
        private readonly ICaller _caller;

        internal tobii_presence_callback_t Callback { get; private set; }

        public PresenceCallbackObject(System.Action<PresenceData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }
        private void CallbackFn(ref tobii_presence_t presence, System.IntPtr user_data)
        {
            // The local copy exists because a lambda cannot capture the ref parameter directly.
            var presence_copy = presence;
            _caller.AddCall(() => presence_copy.ToPresenceData(), _callback);
        }
    }
}
