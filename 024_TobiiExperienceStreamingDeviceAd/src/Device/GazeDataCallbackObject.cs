/*
 * Forwards gaze samples: each struct is copied and handed to the ICaller with a ToGazeData
 * conversion, and the supplied callback receives the resulting GazeData.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class GazeDataCallbackObject
    {
        private readonly System.Action<GazeData> _callback;
        private readonly ICaller _caller;

        internal tobii_gaze_data_callback_t Callback { get; private set; }

        public GazeDataCallbackObject(System.Action<GazeData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }
        private void CallbackFn(ref tobii_gaze_data_t gaze_data, System.IntPtr user_data)
        {
            // A ref parameter cannot be captured by a lambda, so the sample is copied before the
            // conversion is deferred.
            var gaze_data_copy = gaze_data;
            _caller.AddCall(() => gaze_data_copy.ToGazeData(), _callback);
        }
    }
}
