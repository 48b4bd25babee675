/*
 * Adapts the native device-state callback to the managed DeviceStateCallback. It forwards state
 * and error code as ints and ignores the user-data pointer.
 */
namespace Tobii.Gaze.Core.Internal
{
    internal sealed class DeviceStateCallbackWrapper
    {
        private readonly DeviceStateCallback _deviceStateCallback;

        public DeviceStateCallbackWrapper(DeviceStateCallback deviceStateCallback)
        {
            _deviceStateCallback = deviceStateCallback;
            Callback = OnRequest;
        }

        public InternalDeviceStateCallback Callback { get; private set; }
        private void OnRequest(uint state, uint errorCode, System.IntPtr userData)
        {
            // In an unchecked context, a uint above int.MaxValue wraps to a negative int. For
            // example, 0xFFFFFFFF arrives as -1.
            _deviceStateCallback((int)state, (int)errorCode);
        }
    }
}
