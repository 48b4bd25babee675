/*
 * Passes on only the custom binary stream data that belongs to one stream id. The engine-facing
 * delegate drops data with any other id, turns matching data into a byte array, and hands that
 * array and the consumer callback to the caller.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class CustomStreamCallbackObject
    {
        private readonly uint _customStreamId;
        private readonly Action<byte[]> _callback;
        private readonly ICaller _caller;

        internal tobii_custom_binary_callback_t Callback { get; private set; }

        public CustomStreamCallbackObject(uint customStreamId, Action<byte[]> callback, ICaller caller)
        {
            _customStreamId = customStreamId;
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }
        
        private void CallbackFn(ref tobii_custom_data_t data, IntPtr user_data)
        {
            // Data for every other stream id is ignored here, and the consumer is not called for
            // it.
            if (data.custom_stream_id != _customStreamId)
            {
                return;
            }

            var data_copy = data.ToByteArray();
            _caller.AddCall(data_copy, _callback);
        }
    }
}
