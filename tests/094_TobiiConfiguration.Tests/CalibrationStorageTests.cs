using System;
using System.Linq;
using Tobii.Configuration.Calibration;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.InteractionEngine;
using Tobii.Configuration.Storage;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.EyeX.Config;
using Tobii.Tech.NETCommon.TrackingDevice.API.Calibration;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;
using Xunit;

namespace Tobii.Configuration.Tests
{
    /// <summary>
    /// A recalibration of the current profile on the simulated eye tracker: the tracker and
    /// profile read as the flow reads them, the calibration points collected and computed on the
    /// tracker (as the calibration view model does behind its UI, which Mono cannot load), and the
    /// result stored in the profile. Without a licence key the tracker gives no device information,
    /// so the flow's whole configuration (which needs the generation) is not read here.
    /// </summary>
    public class CalibrationStorageTests : IDisposable
    {
        private readonly Harness _harness = new Harness();

        public void Dispose() => _harness.Dispose();

        [Fact]
        public void ARecalibrationIsStoredInTheCurrentProfileForTheTrackersMonitor()
        {
            // The display setup has given the tracker its monitor.
            Assert.Equal(ResultCode.Success, _harness.Device.SetDisplayId(new DisplayId(Harness.MonitorInstanceId, "", "1", "1.0")));

            using (var configurationManager = new ConfigurationManager(new ConfigurationProvider()))
            {
                configurationManager.CreateUserProfile("Alice");
                configurationManager.SetCurrentUserProfile("Alice");
                var deviceState = new DeviceStateProvider(configurationManager, _harness.DeviceAccessor, new OneMonitor(), _harness.CommandInterfaceManager, new OneMonitor());
                Assert.True(deviceState.TryGetEyeTrackerUrl(out var eyeTrackerUrl));
                Assert.True(deviceState.TryGetProfileData(out var profileName, out _));
                Assert.Equal("Alice", profileName);

                var points = CalibrationHelper.GetCalibrationPoints(CalibrationHelper.GetNumberOfCalibrationPoints(CalibrationType.Recalibrate));
                byte[] calibration;
                using (var subscription = (ICalibrationSubscription)_harness.CommandInterfaceManager.Subscribe(CommandInterfaceType.Calibration))
                {
                    Assert.Equal(ResultCode.OK, subscription.Start());
                    Assert.Equal(ResultCode.OK, subscription.Clear());
                    foreach (var point in points)
                    {
                        Assert.Equal(ResultCode.OK, subscription.AddCalibrationPoint(point));
                    }
                    Assert.Equal(ResultCode.OK, subscription.Compute());
                    Assert.Equal(ResultCode.OK, subscription.GetCalibration(out calibration));
                    subscription.Stop();
                }

                var storage = new CalibrationDataStorage(configurationManager, _harness.DeviceAccessor);
                Assert.True(storage.TrySetCalibrationData(eyeTrackerUrl, profileName, points.Length, calibration).Result);

                var stored = configurationManager.GetCalibration(eyeTrackerUrl.ToUri(), new PhysicalMonitorInstanceId(Harness.MonitorInstanceId), "Alice");
                Assert.Equal(calibration, stored.Data);
                Assert.Equal(points.Length, stored.NumberOfCalibrationPoints);
                Assert.Equal("Alice", configurationManager.GetCurrentUserProfile());
                // Nothing is stored for another monitor.
                Assert.Null(configurationManager.GetCalibration(eyeTrackerUrl.ToUri(), new PhysicalMonitorInstanceId(@"DISPLAY\OTHER\1"), "Alice"));
            }
        }
    }
}
