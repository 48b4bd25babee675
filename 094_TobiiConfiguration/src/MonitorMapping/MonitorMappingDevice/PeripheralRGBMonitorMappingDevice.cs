/*
 * Mapping device variant for trackers with an external camera. It places no screen geometry:
 * FinalizeMapping builds a mapping with a default size and a zero offset, using only the monitor's
 * rotation. When the device's platform type matches, it also offers camera selection.
 * InitScreenPlaneSetupViewModel starts the camera manager, FinalizeMapping stores the user's
 * camera, and WriteDisplaySetupToTracker applies that choice before writing the display id. The
 * camera manager is stopped once the write succeeds.
 */
using System.Linq;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.MonitorMapping.CameraSelection;
using Tobii.Configuration.MonitorMapping.ViewModels;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.MonitorMapping.MonitorMappingDevice
{
    public class PeripheralRGBMonitorMappingDevice : MonitorMappingDeviceBase
    {
        private readonly ICameraSelectionManager _cameraSelectionManager;
        /// <summary>
        /// Set by FinalizeMapping only while camera selection is shown. If it is still null at
        /// write time, a default is picked from the manager's list.
        /// </summary>
        private ICamera _selectedCamera;

        public PeripheralRGBMonitorMappingDevice(IEyeTrackerDataLoader loadEyeTrackerDataHelper,
            IDisplaySetupStorage displaySetupResultStore,
            ITemporaryDeviceAccessor temporaryDeviceAccessor,
            IEdidDataInfoReader edidDataInfoReader,
            IVirtualScreen virtualScreen,
            IDisplayUtilsNativeMethods nativeMethods,
            IStatisticsRecorder statisticsRecorder,
            ICameraSelectionManager cameraSelectionManager) : base(loadEyeTrackerDataHelper, displaySetupResultStore, temporaryDeviceAccessor, edidDataInfoReader, virtualScreen, nativeMethods, statisticsRecorder)
        {
            _cameraSelectionManager = cameraSelectionManager;
        }

        public override void Start()
        {
            base.Start();
            // Runs after base.Start, so each restart hides the intro again.
            ScreenPlaneSetupViewModel.ShowIntro = false;
        }

        public override bool WriteDisplaySetupToTracker()
        {
            if (ScreenPlaneSetupViewModel.ShowCameraSelect)
            {
                if (_selectedCamera == null && _cameraSelectionManager.Cameras.Count > 0)
                {
                    // The device's currently selected camera is preferred, then the first camera.
                    // For example, with three cameras and none marked selected, the first is used.
                    _selectedCamera = _cameraSelectionManager.Cameras.FirstOrDefault(c => c.IsSelected) ?? _cameraSelectionManager.Cameras.FirstOrDefault();
                }

                // A false result aborts before the display id is written. This happens when the
                // manager is not started, the camera is null, or the device refuses.
                if (_cameraSelectionManager.SetSelection(_selectedCamera))
                {
                    _statisticsRecorder.Record("display.setup.cameraselected", _selectedCamera?.Name, _selectedCamera?.DevicePath);
                }
                else
                {
                    return false;
                }
            }

            var writeToEyeTracker = base.WriteDisplaySetupToTracker();
            if (writeToEyeTracker)
            {
                // The manager is stopped only after a successful write, so a failed attempt can
                // still change the camera.
                _cameraSelectionManager.Stop();
            }
            return writeToEyeTracker;
        }

        public override bool InitScreenPlaneSetupViewModel()
        {
            _temporaryDeviceAccessor.Devices.Device.GetDeviceInfo(out var deviceInfo);

            // A null device info hides camera selection.
            ScreenPlaneSetupViewModel.ShowCameraSelect = deviceInfo?.PlatformType == "AHORIZOND2C";
            if (ScreenPlaneSetupViewModel.ShowCameraSelect)
            {
                // The returned task is not awaited, so the camera list arrives later through
                // AvailableCamerasUpdated.
                _cameraSelectionManager.Start();
            }

            // Overwriting the model name makes the base lookup below choose the display for this
            // model instead of the reported one.
            CachedEyeTrackerData.ModelName = EyeTrackerModel.Awareness.ToString();

            return base.InitScreenPlaneSetupViewModel();
        }

        public override bool FinalizeMapping(ICamera selectedCamera)
        {
            // This rotation is kept if reading the real one throws ConfigurationException; other
            // exceptions reach the caller.
            MonitorRotation monitorRotation = MonitorRotation.LandscapeClockwise;

            try
            {
                monitorRotation = _nativeMethods.GetMonitorRotation(PhysicalMonitorInstanceId);
            }
            catch (ConfigurationException configurationException)
            {
                this.LogWarning("Monitor mapping view model: Error while getting monitor rotation", configurationException);
            }

            // Size and offset are left at default and zero; only the URL, monitor id and rotation
            // carry real values.
            _monitorMapping = new EyeTrackerToMonitorMapping(
                CachedEyeTrackerData.EyeTrackerUrl,
                PhysicalMonitorInstanceId,
                default(Size),
                Vector3.Zero,
                monitorRotation);

            if (ScreenPlaneSetupViewModel.ShowCameraSelect)
            {
                // When selection is hidden, the argument is ignored. This method always reports
                // success.
                _selectedCamera = selectedCamera;
            }

            return true;
        }
    }
}
