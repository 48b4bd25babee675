/*
 * Turns the engine's remote camera listener notification, which carries only user data, into a
 * call of a parameterless action queued through the caller. The user data is passed along but
 * ignored, and a null action is skipped.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class RemoteCamerasChangedCallbackObject
    {
        private readonly Action _callback;
        private readonly ICaller _caller;

        internal tobii_remote_camera_listener_callback_t Callback { get; private set; }

        public RemoteCamerasChangedCallbackObject(Action callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }

        private void CallbackFn(IntPtr userData)
        {
            _caller.AddCall(userData, data => _callback?.Invoke());
        }
    }
}
