/*
 * Builds the mapping device variant that matches the connected tracker. Create reads device info
 * through the temporary device accessor, records the detected camera type as a statistic, and
 * returns either the peripheral camera variant or the plain eye tracker variant. The view model,
 * tracker URL, monitor id and cached data are filled in through property initializers after
 * construction. An internal camera type, or any other type, yields null, so callers must check the
 * result.
 */
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.MonitorMapping.CameraSelection;
using Tobii.Configuration.MonitorMapping.ViewModels;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.MonitorMapping.MonitorMappingDevice
{
    public class MonitorMappingDeviceFactory : IMonitorMappingDeviceFactory
    {
        private readonly IEyeTrackerDataLoader _loadEyeTrackerDataHelper;
        private readonly IDisplaySetupStorage _displaySetupResultStore;
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;
        private readonly IEdidDataInfoReader _edidDataInfoReader;
        private readonly IVirtualScreen _virtualScreen;
        private readonly IDisplayUtilsNativeMethods _nativeMethods;
        /// <summary>
        /// Passed only to the eye tracker variant.
        /// </summary>
        private readonly IMovingLinesScreenPlaneSetupFactory _movingLinesScreenPlaneSetupFactory;
        private readonly IStatisticsRecorder _statisticsRecorder;
        /// <summary>
        /// Passed only to the peripheral variant. Every peripheral device made by this factory
        /// shares this one instance.
        /// </summary>
        private readonly ICameraSelectionManager _cameraSelectionManager;

        public MonitorMappingDeviceFactory(IEyeTrackerDataLoader loadEyeTrackerDataHelper,
            IDisplaySetupStorage displaySetupResultStore,
            ITemporaryDeviceAccessor temporaryDeviceAccessor,
            IEdidDataInfoReader edidDataInfoReader,
            IVirtualScreen virtualScreen,
            IDisplayUtilsNativeMethods nativeMethods,
            IMovingLinesScreenPlaneSetupFactory movingLinesScreenPlaneSetupFactory,
            IStatisticsRecorder statisticsRecorder,
            ICameraSelectionManager cameraSelectionManager)
        {
            _loadEyeTrackerDataHelper = loadEyeTrackerDataHelper;
            _displaySetupResultStore = displaySetupResultStore;
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            _edidDataInfoReader = edidDataInfoReader;
            _virtualScreen = virtualScreen;
            _nativeMethods = nativeMethods;
            _movingLinesScreenPlaneSetupFactory = movingLinesScreenPlaneSetupFactory;
            _statisticsRecorder = statisticsRecorder;
            _cameraSelectionManager = cameraSelectionManager;
        }

        public MonitorMappingDeviceBase Create(ScreenPlaneSetupViewModel screenPlaneSetupViewModel,
            EyeTrackerUrl eyeTrackerUrl,
            string physicalMonitorInstanceId,
            CachedEyeTrackerData cachedEyeTrackerData)
        {
            var cameraType = ReadCameraType();
            // The type is recorded before the switch, so it is logged even when null is returned.
            _statisticsRecorder.Record("display.setup.cameratype", cameraType);
            switch (cameraType)
            {
                case CameraType.External:
                    // These initializers run after the constructor, so constructors must not read
                    // these properties. Their internal setters limit this to the same assembly.
                    return new PeripheralRGBMonitorMappingDevice(_loadEyeTrackerDataHelper, _displaySetupResultStore, _temporaryDeviceAccessor, _edidDataInfoReader, _virtualScreen, _nativeMethods, _statisticsRecorder, _cameraSelectionManager)
                    {
                        ScreenPlaneSetupViewModel = screenPlaneSetupViewModel,
                        EyeTrackerUrl = eyeTrackerUrl,
                        PhysicalMonitorInstanceId = physicalMonitorInstanceId,
                        CachedEyeTrackerData = cachedEyeTrackerData
                    };
                    
                case CameraType.None:
                    return new EyetrackerMonitorMappingDevice(_loadEyeTrackerDataHelper, _displaySetupResultStore, _temporaryDeviceAccessor, _edidDataInfoReader, _virtualScreen, _nativeMethods, _statisticsRecorder, _movingLinesScreenPlaneSetupFactory)
                    {
                        ScreenPlaneSetupViewModel = screenPlaneSetupViewModel,
                        EyeTrackerUrl = eyeTrackerUrl,
                        PhysicalMonitorInstanceId = physicalMonitorInstanceId,
                        CachedEyeTrackerData = cachedEyeTrackerData
                    };

                // CameraType.Internal lands here too, so a tracker detected as internal gets no
                // mapping device.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both checks need Generation "eyexlite". With that generation, IntegrationType
        /// "Peripheral" gives External and "Internal_display" gives Internal. Any other generation
        /// gives None, for example a different generation with "Peripheral". The comparisons are
        /// exact and case-sensitive, and the call's result code is not checked.
        /// </summary>
        private CameraType ReadCameraType()
        {
            _temporaryDeviceAccessor.Devices.Device.GetDeviceInfo(out DeviceInfo deviceInfo);
            return deviceInfo.Generation == "eyexlite" && deviceInfo.IntegrationType == "Peripheral" ? CameraType.External :
                deviceInfo.Generation == "eyexlite" && deviceInfo.IntegrationType == "Internal_display" ? CameraType.Internal : CameraType.None;
        }
    }
}
