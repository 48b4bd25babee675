/*
 * Bridges the engine's low-frequency head position callback to a domain consumer. Each sample goes
 * into a local, because a lambda cannot capture the ref parameter. Conversion to
 * LowFreqHeadPositionData is wrapped in a delegate that is passed, together with the consumer
 * callback, to the caller.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class LowFreqHeadPositionCallbackObject
    {
        private readonly Action<LowFreqHeadPositionData> _callback;
        private readonly ICaller _caller;

        internal tobii_head_position_callback_t Callback { get; private set; }

        public LowFreqHeadPositionCallbackObject(Action<LowFreqHeadPositionData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }

        private void CallbackFn(ref tobii_low_frequency_head_position_t data, IntPtr user_data)
        {
            var dataCopy = data;

            _caller.AddCall(() => dataCopy.ToLowFreqHeadPositionData(), _callback);
        }
    }
}
