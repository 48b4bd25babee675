/*
 * Gives callers one stable set of command handlers for face ID enrollment, camera selection and
 * pause/resume, which act on the device the devices object currently holds. Each handler is a swap
 * wrapper built once around the first device's handler. When the devices object raises Changed,
 * SwapDevice points all three wrappers at the new device's handlers. One lock serializes
 * construction and every swap, so two device changes never interleave their retargeting.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice;
using Tobii.Experience.Streaming.Domain.Streams;

namespace Tobii.Experience.Streaming.DeviceAdapter
{
    internal class CommandInterfaces : ICommandInterfaces
    {
        /// <summary>
        /// These properties return the same wrapper objects for the lifetime of this instance, so a
        /// caller can keep them across device changes.
        /// </summary>
        public IFaceIdEnrollmentHandler FaceIdEnrollmentHandler => _faceIdEnrollmentHandler;
        public ICameraSelectionHandler CameraSelectionHandler => _cameraSelectionHandler;
        public IPauseResumeDeviceHandler PauseResumeDeviceHandler => _pauseResumeDeviceHandler;

        private readonly SwapFaceIdEnrollmentHandler _faceIdEnrollmentHandler;
        private readonly SwapCameraSelectionHandler _cameraSelectionHandler;
        private readonly SwapPauseResumeDeviceHandler _pauseResumeDeviceHandler;

        /// <summary>
        /// Last device seen: read from the devices object at construction and replaced on every
        /// Changed event.
        /// </summary>
        private ICommandInterfaces _currentCommandInterfaces;

        private readonly object _swapLock = new object();

        public CommandInterfaces(IDevices devices)
        {
            lock (_swapLock)
            {
                // Subscribed before the current device is read, so a change raised during construction
                // is not missed; it waits on the lock until the handlers exist.
                devices.Changed += OnDevicesChanged;
                _currentCommandInterfaces = devices.Device;

                _faceIdEnrollmentHandler = new SwapFaceIdEnrollmentHandler(_currentCommandInterfaces.FaceIdEnrollmentHandler);
                _cameraSelectionHandler = new SwapCameraSelectionHandler(_currentCommandInterfaces.CameraSelectionHandler);
                _pauseResumeDeviceHandler = new SwapPauseResumeDeviceHandler(_currentCommandInterfaces.PauseResumeDeviceHandler);
            }
        }

        /// <summary>
        /// The new device is passed on as ICommandInterfaces, because the three handler accessors
        /// are all SwapDevice needs from it.
        /// </summary>
        private void OnDevicesChanged(object sender, IInternalDevice device)
        {
            SwapDevice(device);
        }

        private void SwapDevice(ICommandInterfaces commandInterfaces)
        {
            lock (_swapLock)
            {
                this.LogDebug("Swapping CommandInterfaces");
                _currentCommandInterfaces = commandInterfaces;

                // The three handlers are retargeted one after another, and callers take no lock, so a
                // caller can briefly see handlers from two different devices.
                _faceIdEnrollmentHandler.Swap(_currentCommandInterfaces.FaceIdEnrollmentHandler);
                _cameraSelectionHandler.Swap(_currentCommandInterfaces.CameraSelectionHandler);
                _pauseResumeDeviceHandler.Swap(_currentCommandInterfaces.PauseResumeDeviceHandler);
            }
        }
    }
}
