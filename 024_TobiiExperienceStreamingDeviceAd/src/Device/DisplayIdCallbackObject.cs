/*
 * Receives display id strings and hands them to the ICaller with a DisplayId.Parse step. Parsing
 * therefore runs in the deferred call rather than inside the callback itself.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.StreamEngine;
using static Tobii.StreamEngine.Interop;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class DisplayIdCallbackObject
    {
        private readonly System.Action<DisplayId> _callback;
        private readonly ICaller _caller;

        internal tobii_display_id_callback_t Callback { get; private set; }

        public DisplayIdCallbackObject(System.Action<DisplayId> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }

        private void CallbackFn(string data, System.IntPtr user_data)
        {
            // The lambda captures this separate string instance instead of the incoming argument.
            var data_copy = string.Copy(data);
            _caller.AddCall(() => DisplayId.Parse(data_copy), _callback);
        }
    }
}
