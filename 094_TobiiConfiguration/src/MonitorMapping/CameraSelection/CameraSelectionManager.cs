/*
 * Keeps a list of cameras from the device's camera selection commands and passes the user's choice
 * back to them. Start attaches this object as a receiver on the camera-set-changed stream when the
 * device has one, then enumerates once. Each later message, arriving through Send, enumerates
 * again and raises AvailableCamerasUpdated with the new list. A non-null stream field marks the
 * manager as started: SetSelection refuses while it is null, and Stop detaches and clears it so
 * Start can run again. With no such stream, the field stays null, so each Start enumerates again
 * and SetSelection returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Configuration.Logging;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged;

namespace Tobii.Configuration.MonitorMapping.CameraSelection
{
    public class CameraSelectionManager : ICameraSelectionManager, IReceiver<CameraSetChangedData>
    {
        public event EventHandler<List<ICamera>> AvailableCamerasUpdated;
        /// <summary>
        /// Null until the first enumeration. After that it is replaced by a new list on each
        /// enumeration and is never null.
        /// </summary>
        public List<ICamera> Cameras { get; private set; }

        private readonly ICameraSelectionHandler _cameraSelectionHandler;
        private readonly IDevicesAndStreams _devicesAndStreams;
        private IAvailabilityStream<CameraSetChangedData> _cameraSetChangedStream;

        public CameraSelectionManager(IDevicesAndStreams devicesAndStreams)
        {
            _cameraSelectionHandler = devicesAndStreams.CommandInterfaces.CameraSelectionHandler;
            _devicesAndStreams = devicesAndStreams;
        }

        public bool SetSelection(ICamera camera)
        {
            if(_cameraSetChangedStream != null)
            {
                // A null camera counts as a failure. Selection is made by DevicePath, and the name
                // is used only for logging.
                if(camera != null && _cameraSelectionHandler.SelectCamera(camera.DevicePath))
                {
                    this.LogInfo($"Camera selected: '{camera?.Name}'");
                    return true;
                }
                else
                {
                    this.LogInfo($"Selection of camera '{camera?.Name}' failed");
                }
            }
            else
            {
                this.LogInfo($"Camera selection is not started, '{camera?.Name}' will not set selected.");
            }

            return false;
        }

        public async Task Start()
        { 
            if(_cameraSetChangedStream != null)
            {
                return;
            }

            // The missing command set is only logged; Start still tries the stream and the
            // enumeration.
            if(!_cameraSelectionHandler.Available)
            {
                this.LogInfo("No camera selection commands are currently available.");
            }

            _cameraSetChangedStream = _devicesAndStreams.DeviceStreams.CameraSetChanged;

            if (_cameraSetChangedStream == null)
            {
                this.LogInfo("No camera set changed stream is currently available.");
            }
            else
            {
                await _cameraSetChangedStream.Publisher.Attach(this);
            }

            // Enumeration runs even without a stream, so Cameras is filled once either way.
            await EnumerateCameras();
        }

        public Task Send(CameraSetChangedData message)
        {
            return EnumerateCameras();
        }

        private async Task EnumerateCameras()
        {
            // A null result from the handler becomes an empty list, so listeners and Cameras.Count
            // never see null.
            Cameras = (await _cameraSelectionHandler.EnumerateCameras())?.ToList() ?? new List<ICamera>();
            AvailableCamerasUpdated?.Invoke(this, Cameras);
        }

        public void Stop()
        {
            if (_cameraSetChangedStream != null)
            {
                // Clearing the field after detaching lets a later Start attach again and makes
                // SetSelection refuse until then.
                _cameraSetChangedStream.Publisher.Detach(this);
                _cameraSetChangedStream = null;
            }
        }
    }
}
