/*
 * Forwards head pose callbacks: each struct is copied, and the copy is handed to the ICaller with
 * a ToHeadPoseData conversion whose result goes to the supplied callback.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class HeadPoseCallbackObject
    {
        private readonly System.Action<HeadPoseData> _callback;
        private readonly ICaller _caller;

        internal tobii_head_pose_callback_t Callback { get; private set; }

        public HeadPoseCallbackObject(System.Action<HeadPoseData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }

        private void CallbackFn(ref tobii_head_pose_t head_pose, System.IntPtr user_data)
        {
            // Copying into a local lets the lambda capture a value, which a ref parameter cannot
            // provide.
            var head_pose_copy = head_pose;
            _caller.AddCall(() => head_pose_copy.ToHeadPoseData(), _callback);
        }
    }
}
