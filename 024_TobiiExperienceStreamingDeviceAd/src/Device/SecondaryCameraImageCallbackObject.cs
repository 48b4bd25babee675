/*
 * Converts each secondary camera image to CameraData as soon as the engine callback fires, then
 * passes the result with the consumer callback to the caller.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class SecondaryCameraImageCallbackObject
    {
        private readonly Action<CameraData> _callback;
        private readonly ICaller _caller;

        internal tobii_secondary_camera_image_callback_t Callback { get; private set; }

        public SecondaryCameraImageCallbackObject(Action<CameraData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }

        private void CallbackFn(ref tobii_secondary_camera_image_t data, IntPtr user_data)
        {
            var cameraData = data.ToCameraData();
            // A null conversion result drops the frame, so the consumer is never called for it.
            if (cameraData != null)
            {
                _caller.AddCall(cameraData, _callback);
            }
        }
    }
}
