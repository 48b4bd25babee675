/*
 * Forwards multiple-face callbacks to the ICaller, converting each struct to MultiFaceData for the
 * supplied callback. The face array is duplicated so the deferred conversion owns its data.
 */
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class MultiFaceCallbackObject
    {
        private readonly System.Action<MultiFaceData> _callback;
        private readonly ICaller _caller;

        internal tobii_multiple_faces_callback_t Callback { get; private set; }

        public MultiFaceCallbackObject(System.Action<MultiFaceData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }
        private void CallbackFn(ref tobii_multiple_faces_t data, System.IntPtr user_data)
        {
            var dataCopy = data;
            // Copying a struct still shares its face_data array reference, so ToArray gives the
            // copy its own array before the deferred conversion reads it.
            dataCopy.face_data = data.face_data.ToArray();
            _caller.AddCall(() => dataCopy.ToMultiFaceData(), _callback);
        }
    }
}
