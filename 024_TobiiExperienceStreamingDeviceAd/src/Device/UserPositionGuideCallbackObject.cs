/*
 * Relays user position guide samples from the engine to a domain consumer. Ref parameters cannot
 * be captured, so the sample is stored in a local the lambda can capture. The caller receives a
 * delegate that converts it to UserPositionGuideData together with the consumer callback.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class UserPositionGuideCallbackObject
    {
        private readonly Action<UserPositionGuideData> _callback;
        private readonly ICaller _caller;

        internal tobii_user_position_guide_callback_t Callback { get; private set; }

        public UserPositionGuideCallbackObject(Action<UserPositionGuideData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }

        private void CallbackFn(ref tobii_user_position_guide_t data, IntPtr user_data)
        {
            var data_copy = data;

            _caller.AddCall(() => data_copy.ToUserPositionGuideData(), _callback);
        }
    }
}
