/*
 * Receives face id state structs, copies each one and hands it to the ICaller with a
 * ToFaceIdStateData conversion, so the supplied callback gets FaceIdStateData rather than the raw
 * struct.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class FaceIdStateCallbackObject
    {
        private readonly System.Action<FaceIdStateData> _callback;
        private readonly ICaller _caller;

        internal tobii_face_id_state_callback_t Callback { get; private set; }

        public FaceIdStateCallbackObject(System.Action<FaceIdStateData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }
        private void CallbackFn(ref tobii_face_id_state_t state, System.IntPtr user_data)
        {
            // A ref parameter cannot be captured by a lambda, so the value is copied into a local
            // first.
            var stateCopy = state;       
            _caller.AddCall(() => stateCopy.ToFaceIdStateData(), _callback);
        }
    }
}
