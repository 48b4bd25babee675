using System;
using System.IO;
using System.Threading;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.Tech.NETCommon.IO.Tests
{
    public sealed class SystemConfigurationTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "IOTests" + Guid.NewGuid().ToString("N"));

        private string ConfigurationPath => Path.Combine(_folder, "Tobii", TobiiFileNameHelper.SystemConfigurationFileName);

        private SystemConfigurationHelper CreateHelper() =>
            new SystemConfigurationHelper(ConfigurationPath, new FileSystem(), new ThreadSleeper(new DefaultTimerFactory()));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void WrittenConfigurationIsReadBackAndAMissingFileGivesDefaults()
        {
            var helper = CreateHelper();
            Assert.False(helper.GetSystemConfiguration(out var defaults));
            Assert.False(defaults.SystemQuit);

            helper.WriteSystemConfiguration(new SystemConfiguration { SystemQuit = true, SystemEnabled = false, LastConnectedDevice = "IS5" });

            Assert.True(helper.GetSystemConfiguration(out var read));
            Assert.True(read.SystemQuit);
            Assert.False(read.SystemEnabled);
            Assert.Equal("IS5", read.LastConnectedDevice);
            Assert.Contains("\"SystemQuit\": \"True\"", File.ReadAllText(ConfigurationPath));
        }

        [Fact]
        public void OlderAndBrokenFilesAreHandled()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationPath));
            var helper = CreateHelper();

            // A file from before SystemQuit existed: SystemDisabled stands in for it, SystemEnabled defaults to true.
            File.WriteAllText(ConfigurationPath, "{ \"SystemDisabled\": \"True\" }");
            Assert.True(helper.GetSystemConfiguration(out var migrated));
            Assert.True(migrated.SystemQuit);
            Assert.True(migrated.SystemEnabled);
            Assert.Null(migrated.LastConnectedDevice);

            File.WriteAllText(ConfigurationPath, "{ not json");
            Assert.False(helper.GetSystemConfiguration(out _));
            Assert.False(File.Exists(ConfigurationPath));
        }

        [Fact]
        public void WritingIsSkippedWhenTheFolderMayNotBeCreated()
        {
            CreateHelper().WriteSystemConfiguration(new SystemConfiguration(), createFolderIfNotExists: false);
            Assert.False(Directory.Exists(Path.GetDirectoryName(ConfigurationPath)));
        }

        [Fact]
        public void WatcherReportsTheFileAppearingAndDisappearing()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationPath));
            var changed = new AutoResetEvent(false);
            using (var watcher = new FileWatcherFactory(new DefaultTimerFactory()).Create(ConfigurationPath))
            {
                watcher.Changed += (sender, args) => changed.Set();
                Assert.False(watcher.Available);

                CreateHelper().WriteSystemConfiguration(new SystemConfiguration());
                Assert.True(changed.WaitOne(TimeSpan.FromSeconds(10)));
                Assert.True(SpinWait.SpinUntil(() => watcher.Available, TimeSpan.FromSeconds(10)));

                File.Delete(ConfigurationPath);
                Assert.True(SpinWait.SpinUntil(() => !watcher.Available, TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void WatcherWaitsForAMissingFolderAndRetriesEveryFiveSeconds()
        {
            var time = new VirtualTimeProvider();
            using (var watcher = new FileWatcherFactory(new VirtualTimerFactory(time)).Create(ConfigurationPath))
            {
                Assert.False(watcher.Available);
                CreateHelper().WriteSystemConfiguration(new SystemConfiguration());

                time.Tick(TimeSpan.FromSeconds(4));
                Assert.False(watcher.Available);
                time.Tick(TimeSpan.FromSeconds(1));
                Assert.True(watcher.Available);
            }
        }
    }
}
