using System;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.MonitorMapping;
using Tobii.Configuration.MonitorMapping.CameraSelection;
using Tobii.Configuration.MonitorMapping.MonitorMappingDevice;
using Tobii.Configuration.MonitorMapping.ViewModels;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.StreamEngine.Simulation;
using Xunit;

namespace Tobii.Configuration.Tests
{
    /// <summary>
    /// The display setup of an eye tracker on the simulated tracker, step by step as the monitor
    /// mapping view model drives it (Mono cannot load its message box types). Without a licence
    /// key the tracker gives no device information, so its data is given as the view model keeps
    /// it cached between runs.
    /// </summary>
    public class MonitorMappingTests : IDisposable
    {
        private const string Model = "PCEye_Go";
        private readonly Harness _harness = new Harness();

        public void Dispose() => _harness.Dispose();

        [Fact]
        public void TheLinesTheUserSetGiveTheDisplayAreaAndIdWrittenToTheTracker()
        {
            var monitor = new OneMonitor();
            var virtualScreen = new VirtualScreen(monitor);
            virtualScreen.Init();
            var screenPlaneSetup = new ScreenPlaneSetupViewModel(_harness.Statistics,
                new CameraSelectViewModel(new CameraSelectionManager(_harness.DevicesAndStreams)), new DuplicatedMonitorSelectViewModel(virtualScreen));
            var specifications = new EyeTrackerStaticSpecificationsProvider();
            var url = new EyeTrackerUrl(SimulatedEyeTracker.Url);
            var mappingDevice = new EyetrackerMonitorMappingDevice(new EyeTrackerDataLoader(_harness.DeviceAccessor, specifications),
                new DisplaySetupStorage(_harness.DeviceAccessor, monitor, monitor), _harness.DeviceAccessor, monitor, virtualScreen, monitor,
                _harness.Statistics, new MovingLinesScreenPlaneSetupFactory(monitor))
            {
                ScreenPlaneSetupViewModel = screenPlaneSetup,
                EyeTrackerUrl = url,
                PhysicalMonitorInstanceId = Harness.MonitorInstanceId,
                CachedEyeTrackerData = new CachedEyeTrackerData { EyeTrackerUrl = url, ModelName = Model, EyeTrackerSpecifications = specifications.GetSpecifications(Model) }
            };

            mappingDevice.Start();
            Assert.True(mappingDevice.CheckResolution());
            Assert.True(mappingDevice.InitScreenPlaneSetupViewModel());
            Assert.Equal(EyeTrackerModel.PCEyeGo, screenPlaneSetup.DisplayedEyeTrackerModel);

            // The user moves the lines to the tracker's ends, at 30% and 70% of the screen, and is done.
            var estimate = screenPlaneSetup.MovingLinesScreenPlaneSetup;
            screenPlaneSetup.MovingLinesScreenPlaneSetup = new MovingLinesScreenPlaneSetup(estimate.EyeTrackerSpecifications, estimate.MonitorAspectRatio, 0.3, 0.7);
            screenPlaneSetup.Apply();
            Assert.True(mappingDevice.FinalizeMapping(null));
            Assert.True(mappingDevice.WriteDisplaySetupToTracker());

            Assert.Equal(ResultCode.Success, _harness.Device.GetDisplayId(out var displayId));
            Assert.Equal(Harness.MonitorInstanceId, displayId.MonitorInstanceId);
            Assert.Equal(ResultCode.Success, _harness.Device.GetDisplayArea(out var displayArea));
            // The tracker spans 40% of the screen's width, and the 16:9 screen's height follows.
            var width = estimate.EyeTrackerSpecifications.EyeTrackerWidth / 0.4;
            Assert.Equal(width, displayArea.PhysicalSizeMillimeters.X, 1);
            Assert.Equal(width * 9 / 16, displayArea.PhysicalSizeMillimeters.Y, 1);
            Assert.Contains("display.setup.completed", _harness.Statistics.Keys);
            Assert.Contains("display.setup.displayarea", _harness.Statistics.Keys);
            Assert.Contains("display.setup.displayid", _harness.Statistics.Keys);
        }
    }
}
