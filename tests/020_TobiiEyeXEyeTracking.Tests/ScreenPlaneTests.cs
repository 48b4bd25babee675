using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.StreamEngine.Simulation;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.EyeTracking.Tests
{
    public class ScreenPlaneTests
    {
        [Fact]
        public void BuiltInTrackersScreenPlaneIsTheDisplayAreaTheTrackerReports()
        {
            var deviceInfo = SimulatedEyeTracker.DeviceInfo;
            var builtIn = deviceInfo;
            builtIn.integration_type = "Internal_display";
            SimulatedEyeTracker.DeviceInfo = builtIn;
            try
            {
                EyeTrackingLayer.SetTrackerDisplayArea(EyeTrackingLayer.DisplayArea(-172.5f, 172.5f, 200, 6));
                using (var layer = new EyeTrackingLayer(l => l.Components.RegisterProviderComponent(
                    new ScreenPlaneForBuilltInScreenAndTrackerCombination(l.Components, l.StateManager))))
                {
                    layer.AddMonitor(@"\\.\DISPLAY1", @"\\.\DISPLAY1\Monitor0", @"DISPLAY\SIM0001\4&1a2b3c&0&UID0", "0 0 1920 1080", removable: false);
                    layer.Enabler.SetClientConnected(true);
                    layer.Start();

                    var displaySize = Size.Empty;
                    Assert.True(HostingTests.WaitFor(() => layer.HostManager.CurrentActiveHost.Uri != null
                        && layer.HostManager.CurrentActiveHost.TryGetDisplaySize(out displaySize) && displaySize.Width > 0));
                    Assert.Equal(345, displaySize.Width, 3);
                    Assert.Equal(194, displaySize.Height, 3);
                }
            }
            finally
            {
                SimulatedEyeTracker.DeviceInfo = deviceInfo;
            }
        }
    }
}
