using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Extension2.Common.Tobii.EyeX.ConfigLauncher;
using ConfigApplicationLauncher = Tobii.EyeX.Extension2.Common.Tobii.EyeX.ConfigLauncher.ConfigApplicationLauncher;
using Xunit;

namespace Tobii.EyeX.Extension2.Tests
{
    public class ConfigApplicationLauncherTests : IDisposable
    {
        private const string SettingsOverrideKey = @"SOFTWARE\Tobii\EyeX\CustomizedConfigApps\Settings";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "extension2-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Points the settings tool's registry override at a script that notes its arguments and
        /// exits with the code given as its second argument.
        /// </summary>
        public ConfigApplicationLauncherTests()
        {
            Directory.CreateDirectory(_folder);
            var script = Path.Combine(_folder, "settings.sh");
            File.WriteAllText(script, $"echo \"$@\" > {_folder}/args\nexit $2\n");
            using (var key = Registry.LocalMachine.CreateSubKey(SettingsOverrideKey))
            {
                key.SetValue("Path", "/bin/sh");
                key.SetValue("CommandLineArguments", script + " -X");
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(SettingsOverrideKey, false);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheSettingsToolRunsFromItsRegistryOverrideAndAFailingExitIsReported()
        {
            var launched = new BlockingCollection<ConfigApplicationLaunchedEventArgs>();
            var exits = new BlockingCollection<ConfigApplicationExitEventArgs>();
            using (var launcher = new ConfigApplicationLauncher(null))
            {
                launcher.ApplicationLaunched += (sender, e) => launched.Add(e);
                launcher.ApplicationExit += (sender, e) => exits.Add(e);

                Assert.True(launcher.TryLaunch(ConfigApplicationId.ConfigurationPage, "3"));

                Assert.True(launched.TryTake(out var launch, 5000));
                Assert.Equal(ConfigApplicationId.ConfigurationPage, launch.ApplicationId);
                Assert.True(exits.TryTake(out var exit, 20000));
                Assert.Equal(ConfigApplicationExitCode.Failure, exit.ApplicationExitCode);
                Assert.Equal("-X 3", File.ReadAllText(Path.Combine(_folder, "args")).Trim());
            }
        }

        [Fact]
        public void DisposingWhileAnExitedToolIsStillBeingReported_DoesNotThrow()
        {
            var exited = new ManualResetEventSlim();
            var reported = new ManualResetEventSlim();
            var launcher = new ConfigApplicationLauncher(null);
            launcher.ApplicationExit += (sender, e) =>
            {
                exited.Set();
                reported.Wait(5000);
            };

            Assert.True(launcher.TryLaunch(ConfigApplicationId.ConfigurationPage, "0"));
            Assert.True(exited.Wait(20000));
            Task.Delay(500).ContinueWith(t => reported.Set());

            launcher.Dispose();
        }

        [Fact]
        public void A_tool_without_an_override_runs_from_its_installed_folder_with_its_own_argument()
        {
            const string appPathKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Tobii.EyeX.Config.exe";
            using (var key = Registry.LocalMachine.CreateSubKey(appPathKey))
            {
                key.SetValue("Path", _folder);
            }

            try
            {
                var resolver = new ApplicationResolver(null, new ApplicationResolverExtension());

                resolver.GetPathAndCommandLineArguments(ConfigApplicationId.CalibrateEyeX, out var path, out var arguments);

                Assert.Equal(Path.Combine(_folder, "Tobii.EyeX.Configuration.exe"), path);
                Assert.Equal("-C", arguments);
                Assert.Throws<NotSupportedException>(() => resolver.GetPathAndCommandLineArguments(ConfigApplicationId.Home, out path, out arguments));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(appPathKey, false);
            }
        }
    }
}
