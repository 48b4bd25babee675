using System;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.StreamEngine;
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

        [Fact]
        public void ACompleteScreenPlaneForTheSelectedMonitorIsNotMergedWithTheTrackersTemplate()
        {
            const string instanceId = @"DISPLAY\SIM0002\4&1a2b3c&0&UID0";
            var mounting = SimulatedEyeTracker.GeometryMounting;
            // The tracker's own mounting template sits 30 mm higher than the plane says.
            SimulatedEyeTracker.GeometryMounting = new tobii_geometry_mounting_t { external_offset_mm_xyz = new TobiiVector3 { y = 30 } };
            try
            {
                using (var layer = new EyeTrackingLayer(l => l.Components.RegisterProviderComponent(
                    new ScreenPlaneForSelectedMonitor(l.Components, l.StateManager))))
                {
                    layer.AddMonitor(@"\\.\DISPLAY1", @"\\.\DISPLAY1\Monitor0", instanceId, "0 0 1920 1080", removable: true);
                    // The tracker's monitor, its size and the tracker's offsets from it: together a complete plane.
                    layer.StateManager.SetStateValue("signal.tracker.trackingSpaces.mappings.set", Bag(SimulatedEyeTracker.Url, Bag("primary", instanceId)));
                    layer.StateManager.SetStateValue("signal.tracker.trackingSpaces.spaces.set", Bag(instanceId, Bag("PhysicalMonitorSizeMm", Bag("Width", 510.0, "Height", 290.0))));
                    layer.StateManager.SetStateValue("signal.tracker.trackingSpaces.geometries.set",
                        Bag((string)new TrackingSpaceGeometryIdentifier(new Uri(SimulatedEyeTracker.Url), instanceId, string.Empty),
                            Bag("InternalOffsetMm", Vector(0, 0, 0), "ExternalOffsetMm", Vector(0, 0, 0))));
                    layer.Enabler.SetClientConnected(true);
                    layer.Start();

                    Parallelogram3 area = null;
                    Assert.True(HostingTests.WaitFor(() => (area = layer.Configuration.GetStoredDisplayArea(new Uri(SimulatedEyeTracker.Url),
                        new PhysicalMonitorInstanceId(instanceId))) != null && !area.Equals(Parallelogram3.Empty)));
                    Assert.Equal(-255, area.BottomLeft.X, 3);
                    Assert.Equal(0, area.BottomLeft.Y, 3);
                    Assert.Equal(0, area.BottomLeft.Z, 3);
                }
            }
            finally
            {
                SimulatedEyeTracker.GeometryMounting = mounting;
            }
        }

        private static IPropertyBag Bag(params object[] namesAndValues)
        {
            var builder = new PropertyBagBuilder();
            for (var i = 0; i < namesAndValues.Length; i += 2) builder.Add((string)namesAndValues[i], namesAndValues[i + 1]);
            return builder.Build();
        }

        private static IPropertyBag Vector(double x, double y, double z) => Bag("X", x, "Y", y, "Z", z);
    }
}
