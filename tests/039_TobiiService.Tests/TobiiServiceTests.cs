using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.Plugin.Interface;
using Tobii.Service.Plugins.Moonshot;
using Xunit;

namespace Tobii.Service.Tests
{
    public class TobiiServiceTests
    {
        private const string UserSid = "S-1-5-21-390002";

        [Fact]
        public void StartSetsUpTheSessionAndRunsThePluginsOfThePluginsFolder()
        {
            var localAppData = Path.Combine(Path.GetTempPath(), "tobii-user-" + Guid.NewGuid().ToString("N"));
            var pluginFolder = Path.Combine(Path.GetDirectoryName(typeof(TobiiService).Assembly.Location), "plugins");
            Directory.CreateDirectory(pluginFolder);
            var plugin = typeof(MoonshotPlugin).Assembly.Location;
            File.Copy(plugin, Path.Combine(pluginFolder, Path.GetFileName(plugin)), true);
            // The session's user: the test override the user lookup knows, and that user's folders.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TobiiTest", "CustomUserValueKey", UserSid);
            Registry.SetValue($@"HKEY_USERS\{UserSid}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "Local AppData", localAppData);
            var logs = new StoringLoggerFactory();
            LoggingService.Init(logs);
            var log = logs.GetStoringLoggerInstance();
            var service = new TestService();
            try
            {
                service.Start();
                WaitFor(() => log.Info.ToArray().Any(m => m.Contains("Tobii Service loaded 1 out of 1 plugin modules")));
                Assert.True(File.Exists(Path.Combine(localAppData, "Tobii", "tobii_system_configuration")));

                service.Command((int)CustomCommands.MoonshotRestartTracker);
                Assert.Contains(log.Errors.ToArray(), m => m.Contains("MoonshotPlugin: Could not restart tracker"));

                service.StopService();
                Assert.Contains(log.Info.ToArray(), m => m.Contains("Tobii Service stopped plugin \"MoonshotPlugin\""));
            }
            finally
            {
                LoggingService.Init(null);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TobiiTest", false);
                Registry.Users.DeleteSubKeyTree(UserSid, false);
                // Written by the engine's module handler.
                using (var perUser = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Tobii\EyeX\PerUser", true))
                {
                    perUser?.DeleteValue("EyeTrackingEnabled", false);
                }
                Directory.Delete(pluginFolder, true);
                if (Directory.Exists(localAppData))
                {
                    Directory.Delete(localAppData, true);
                }
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!Holds(condition))
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(100);
            }
        }

        // The storing logger's lists are not for reading while the service's threads still log.
        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// The service as the control manager drives it; the runtime services are asked of a list,
        /// which Mono cannot query.
        /// </summary>
        private sealed class TestService : TobiiService
        {
            public TestService() : base(new RuntimeServices())
            {
            }

            public void Start() => OnStart(new string[0]);

            public void Command(int command) => OnCustomCommand(command);

            public void StopService() => OnStop();
        }

        private sealed class RuntimeServices : IRuntimeServiceSelectorHelper
        {
            public List<string> Select() => new List<string> { "Tobii Runtime Service Test" };
        }
    }
}
