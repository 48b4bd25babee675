using System;
using System.IO;
using System.Threading;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.Config.Tests
{
    /// <summary>
    /// Runs against the TetConfig stand-in (stubs/TetConfig), each test on a store of its own in a fresh folder.
    /// </summary>
    public class ConfigurationProviderTests : IDisposable
    {
        private static readonly Uri Tracker = new Uri("tobii-ttp://IS5SIM-000001");
        private static readonly PhysicalMonitorInstanceId Monitor = new PhysicalMonitorInstanceId(@"DISPLAY\SIM0001\4&1a2b3c&0&UID0");
        private readonly string _store = Path.Combine(Path.GetTempPath(), "tetconfig-tests-" + Guid.NewGuid().ToString("N"));

        public ConfigurationProviderTests()
        {
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", _store);
        }

        public void Dispose()
        {
            if (Directory.Exists(_store)) Directory.Delete(_store, true);
        }

        [Fact]
        public void CreatedProfileIsSetCurrentAndListed()
        {
            using (var provider = new ConfigurationProvider())
            {
                provider.CreateUserProfile("Alice");
                provider.SetCurrentUserProfile("Alice");

                Assert.Equal("Alice", provider.GetCurrentUserProfile());
                Assert.Equal(new[] { "Alice" }, provider.GetUserProfiles());
                Assert.Throws<ArgumentException>(() => provider.CreateUserProfile("Al/ice"));
            }
        }

        [Fact]
        public void MonitorMappingIsReadBackByANewProvider()
        {
            var displayArea = new Parallelogram3(new Vector3(-255, 300, 20), new Vector3(255, 300, 20), new Vector3(-255, 10, 0));
            using (var provider = new ConfigurationProvider())
            {
                provider.SetPhysicalMonitorInstanceId(Tracker, Monitor);
                Assert.True(provider.TryStoreDisplayArea(Tracker, Monitor, displayArea));
            }

            using (var provider = new ConfigurationProvider())
            {
                Assert.Equal(Monitor, provider.GetMonitorInstanceId(Tracker));
                Assert.Equal(displayArea, provider.GetStoredDisplayArea(Tracker, Monitor));
            }
        }

        [Fact]
        public void CalibrationIsKeptPerProfileOnTheTrackersMonitor()
        {
            using (var provider = new ConfigurationProvider())
            {
                provider.CreateUserProfile("Bob");
                provider.SetPhysicalMonitorInstanceId(Tracker, Monitor);
                var calibration = new UserCalibrationData("2024-01-02T03:04:05", 5, new byte[] { 1, 2, 3, 250 });

                provider.SetCalibration(Tracker, "Bob", calibration);

                Assert.Equal(calibration, provider.GetCalibration(Tracker, "Bob"));
                provider.DeleteCalibration(Tracker, "Bob");
                Assert.Null(provider.GetCalibration(Tracker, "Bob"));
            }
        }

        [Fact]
        public void StoredChangeRaisesConfigurationChanged()
        {
            using (var provider = new ConfigurationProvider())
            using (var changed = new ManualResetEventSlim())
            {
                provider.ConfigurationChanged += (sender, e) => changed.Set();

                provider.SetDefaultEyeTrackerUri(Tracker);

                Assert.True(changed.Wait(3000));
                Assert.Equal(Tracker, provider.GetDefaultEyeTrackerUri());
            }
        }
    }
}
