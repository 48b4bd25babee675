using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Service.EulaUtil;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.Service.Tests
{
    /// <summary>
    /// One session's software: the EULA gate and the exit flag of the system configuration file,
    /// seen by a module handler.
    /// </summary>
    public class SoftwareHandlerTests : IDisposable
    {
        private const string UserSid = "S-1-5-21-390001";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tobii-service-" + Guid.NewGuid().ToString("N"));
        private readonly DefaultTimerFactory _timerFactory = new DefaultTimerFactory();
        private readonly RecordingModule _module = new RecordingModule();
        private readonly RecordingStatistics _statistics = new RecordingStatistics();
        private readonly SystemConfigurationHelper _configuration;

        public SoftwareHandlerTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Tobii"));
            _configuration = new SystemConfigurationHelper(Path.Combine(_folder, "Tobii", TobiiFileNameHelper.SystemConfigurationFileName),
                new FileSystem(), new ThreadSleeper(_timerFactory));
        }

        public void Dispose()
        {
            Registry.Users.DeleteSubKeyTree(UserSid, false);
            Directory.Delete(_folder, true);
        }

        private SoftwareHandler Start(bool waitForEula)
        {
            _configuration.WriteSystemConfiguration(new SystemConfiguration { SystemQuit = false, SystemEnabled = true });
            var environment = new TestEnvironment(_folder, waitForEula);
            var fileWatcherFactory = new FileWatcherFactory(_timerFactory);
            var exitWatcher = new ExitWatcher(_configuration, new PerUserSettingsHelper(), environment,
                fileWatcherFactory.CreateEx(_configuration.SystemConfigurationPath), _timerFactory);
            var eulaHelper = new EulaHelperFactory(new FileSystem(), new ServiceRegistry(), new SessionUser(), environment)
                .Create(new SessionId { Id = 1 }, fileWatcherFactory);
            var handler = new SoftwareHandler(exitWatcher, eulaHelper, environment, new List<IModuleHandler> { _module }, _statistics, _timerFactory);
            handler.Start();
            return handler;
        }

        [Fact]
        public void ModulesWaitForTheEulaAndStartOnceItIsAccepted()
        {
            var handler = Start(waitForEula: true);
            Assert.Equal("Stop BeforeEulaAccepted", _module.Next());

            // The EULA dialog's temporary accept file; the service moves its version to the registry.
            File.WriteAllText(Path.Combine(_folder, "Tobii", TobiiFileNameHelper.TemporaryAcceptEulaFileName), "1.2.0");

            Assert.Equal("Start Enabled", _module.Next());
            Assert.Equal("1.2.0", ServiceRegistryUtil.ReadEULA("AcceptedEulaVersion", null, UserSid));
            Assert.Equal("1.2.0", ServiceRegistryUtil.ReadEULA("InstalledEulaVersion", null, UserSid));
            handler.Stop(StopReason.Termination);
            Assert.Equal("Stop Termination", _module.Next());
        }

        [Fact]
        public void SystemQuitInTheConfigurationFileStopsTheModules()
        {
            var handler = Start(waitForEula: false);
            Assert.Equal("Start Enabled", _module.Next());

            _configuration.WriteSystemConfiguration(new SystemConfiguration { SystemQuit = true, SystemEnabled = true });

            Assert.Equal("Stop ExitFlag", _module.Next());
            Assert.Contains("system.software.shutdown", _statistics.Keys);
            handler.Stop(StopReason.Termination);
        }

        [Fact]
        public void AServiceNotYetRunningDelaysTheStartOfTheModules()
        {
            // As after hibernation: the exit flag is clear, but the service has not come up yet.
            _module.Running = false;
            var handler = Start(waitForEula: false);

            Assert.Equal("nothing", _module.Next(TimeSpan.FromSeconds(5)));
            Assert.Equal("Start Enabled", _module.Next());
            handler.Stop(StopReason.Termination);
        }

        private sealed class RecordingModule : IModuleHandler, IServiceModuleHandler
        {
            private readonly BlockingCollection<string> _calls = new BlockingCollection<string>();

            public bool Running { get; set; } = true;

            public string Next() => Next(TimeSpan.FromSeconds(20));

            public string Next(TimeSpan timeout) => _calls.TryTake(out var call, timeout) ? call : "nothing";

            public void Start(StartReason reason, StartCondition startCondition) => _calls.Add($"Start {startCondition}");

            public Task StopAsync(StopReason reason)
            {
                _calls.Add($"Stop {reason}");
                return Task.CompletedTask;
            }

            public void ResumeSuspend()
            {
            }
        }

        private sealed class RecordingStatistics : IRecordStatistics
        {
            public ConcurrentQueue<string> Keys { get; } = new ConcurrentQueue<string>();

            public void Record(string key, params object[] arguments) => Keys.Enqueue(key);
        }

        private sealed class SessionUser : IProcessHelperUtils
        {
            public bool GetUserSid(out string userSid, uint sessionId, Action<string> logger)
            {
                userSid = UserSid;
                return true;
            }
        }

        private sealed class TestEnvironment : IEnvironment
        {
            private readonly string _folder;
            private readonly bool _waitForEula;

            public TestEnvironment(string folder, bool waitForEula)
            {
                _folder = folder;
                _waitForEula = waitForEula;
            }

            public string GetFolderPath(Environment.SpecialFolder specialFolder) => _folder;

            public bool GetWaitForEulaConfiguration() => _waitForEula;

            public bool GetDeviceDefaultEnabledConfiguration() => true;

            public bool GetKillOnDisableConfiguration() => false;
        }
    }
}
