/*
 * Turns the result of an on-screen moving-lines setup into a display area written to an eye
 * tracker. InitScreenPlaneSetupViewModel seeds the shared ScreenPlaneSetupViewModel with starting
 * line positions from a factory. FinalizeMapping reads the size and offset the user settled on
 * back into _monitorMapping. WriteDisplaySetupToTracker then builds the display area from that
 * mapping plus the tracker's specifications and sends it to the device. The init and write steps
 * call their base implementation only after their own work succeeds, and the write step relies on
 * FinalizeMapping having run first.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.Configuration.MonitorMapping.MonitorMappingDevice
{
    public class EyetrackerMonitorMappingDevice : MonitorMappingDeviceBase
    {
        /// <summary>
        /// Builds the starting moving-lines setup from the monitor id, the cached tracker data and
        /// the current mapping; only InitScreenPlaneSetupViewModel uses it.
        /// </summary>
        private readonly IMovingLinesScreenPlaneSetupFactory _movingLinesScreenPlaneSetupFactory;

        public EyetrackerMonitorMappingDevice(
            IEyeTrackerDataLoader loadEyeTrackerDataHelper,
            IDisplaySetupStorage displaySetupResultStore,
            Tobii.Tech.NETCommon.TrackingDevice.API.ITemporaryDeviceAccessor temporaryDeviceAccessor,
            IEdidDataInfoReader edidDataInfoReader,
            Tobii.Configuration.Common.DisplayUtils.IVirtualScreen virtualScreen,
            Tobii.Configuration.Common.DisplayUtils.IDisplayUtilsNativeMethods nativeMethods,
            IStatisticsRecorder statisticsRecorder,
            IMovingLinesScreenPlaneSetupFactory movingLinesScreenPlaneSetupFactory)
            : base(loadEyeTrackerDataHelper, displaySetupResultStore, temporaryDeviceAccessor, edidDataInfoReader, virtualScreen,
                nativeMethods, statisticsRecorder)
        {
            _movingLinesScreenPlaneSetupFactory = movingLinesScreenPlaneSetupFactory;
        }

        public override bool WriteDisplaySetupToTracker()
        {
            // Without cached tracker data there is nothing to compose, so nothing is written, the
            // base write is skipped, and true lets the caller carry on.
            if (CachedEyeTrackerData == null)
            {
                return true;
            }

            var eyeTrackerSpecifications = CachedEyeTrackerData.EyeTrackerSpecifications;
            var internalOffset = eyeTrackerSpecifications.InternalOffset;
            // The external offset adds the user-measured offset from _monitorMapping to the
            // specification's own offset, so this reads the mapping that FinalizeMapping produced.
            var displayAreaGeometry = new Experience.Streaming.Domain.Streams.Device.DisplayArea.DisplayAreaGeometry(eyeTrackerSpecifications.MountingAngle.AsDegrees,
                                                                  eyeTrackerSpecifications.ExternalOffset + _monitorMapping.ExternalOffsetMillimeters, internalOffset);

            var displayArea = Experience.Streaming.Domain.Streams.Device.DisplayArea.DisplayAreaUtils.ComposeDisplayArea(displayAreaGeometry, _monitorMapping.MonitorSizeMillimeters.ToVector2());

            // Only ResultCode.Success counts; any other code makes the method return false.
            var success = _temporaryDeviceAccessor.Devices.Device.SetDisplayArea(displayArea) == Experience.Streaming.DeviceAdapter.ResultCode.Success;

            if (success)
            {
                // The three corners are recorded only for a display area the device accepted.
                _statisticsRecorder.Record("display.setup.displayarea",
                    displayArea.TopLeft.ToString(), displayArea.TopRight.ToString(), displayArea.BottomLeft.ToString());
            }

            // Short-circuit: the base write runs only when the display area was accepted.
            return success && base.WriteDisplaySetupToTracker();
        }


        public override bool InitScreenPlaneSetupViewModel()
        {
            var eyeTrackerSpecifications = CachedEyeTrackerData.EyeTrackerSpecifications;
            // A ratio of exactly 1 or less makes LineIsOnSide true below, so the lines then mark
            // the tracker's edges directly.
            ScreenPlaneSetupViewModel.EyeTrackerToLineWidthProportion = eyeTrackerSpecifications.TotalWidth / eyeTrackerSpecifications.EyeTrackerWidth;

            var movingLinesScreenPlaneSetup = _movingLinesScreenPlaneSetupFactory.CreateMovingLinesScreenPlaneSetup(PhysicalMonitorInstanceId, CachedEyeTrackerData, _monitorMapping);

            // A null setup means no estimate, so mapping fails without running the base
            // initialisation.
            if (movingLinesScreenPlaneSetup == null)
            {
                this.LogError("MonitorMappingViewModel: Could not estimate a moving line screen plane setup, failed to start mapping");
                return false;
            }

            // Assigning the setup resets and clamps both line positions, so the values recorded
            // just below are the clamped starting positions.
            ScreenPlaneSetupViewModel.MovingLinesScreenPlaneSetup = movingLinesScreenPlaneSetup;
            ScreenPlaneSetupViewModel.LineIsOnSide = ScreenPlaneSetupViewModel.EyeTrackerToLineWidthProportion <= 1;
            _statisticsRecorder.Record("display.setup.initialeyetrackerposition", ScreenPlaneSetupViewModel.LeftLineXNormalized, ScreenPlaneSetupViewModel.RightLineXNormalized);

            return base.InitScreenPlaneSetupViewModel();
        }

        public override bool FinalizeMapping(ICamera selectedCamera)
        {
            var monitorSizeMillimeters = ScreenPlaneSetupViewModel.MovingLinesScreenPlaneSetup.MonitorSizeMillimeters;
            // A zero width or height rejects the mapping before any rotation lookup or mapping
            // update.
            if (monitorSizeMillimeters.Width.Equals(0) || monitorSizeMillimeters.Height.Equals(0))
            {
                this.LogWarning($"Failed to estimate monitor size");
                return false;
            }

            // Landscape is kept only when the rotation query throws ConfigurationException; other
            // exceptions propagate.
            var monitorRotation = MonitorRotation.Landscape;

            try {
                monitorRotation = _nativeMethods.GetMonitorRotation(PhysicalMonitorInstanceId);
            } catch (Tobii.Configuration.Common.DisplayUtils.ConfigurationException ex) {
                this.LogWarning("Monitor mapping view model: Error while getting monitor rotation", ex);
            }

            // Replaces _monitorMapping, which WriteDisplaySetupToTracker reads next.
            _monitorMapping = new EyeTrackerToMonitorMapping(CachedEyeTrackerData.EyeTrackerUrl, PhysicalMonitorInstanceId,
                ScreenPlaneSetupViewModel.MovingLinesScreenPlaneSetup.MonitorSizeMillimeters, ScreenPlaneSetupViewModel.MovingLinesScreenPlaneSetup.ExternalOffsetMillimeters,
                monitorRotation);
            
            return true;
        }
    }
}
