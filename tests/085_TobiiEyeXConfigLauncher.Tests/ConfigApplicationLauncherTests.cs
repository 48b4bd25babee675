using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Tobii.EyeX.ConfigLauncher;
using Xunit;

namespace Tobii.EyeX.ConfigLauncher.Tests
{
    public class ConfigApplicationLauncherTests : IDisposable
    {
        private const string AppPathKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Tobii.Configuration.exe";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "configlauncher-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Installs a stand-in configuration program: a script that notes its arguments, runs for a few seconds (so the launcher sees it even on a busy machine) and
        /// exits with the given code. Its interpreter is a copy of /bin/sh named like the program, so that the
        /// running process carries the program's name, which the launcher polls for.
        /// </summary>
        public ConfigApplicationLauncherTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "sh"));
            var shell = Path.Combine(_folder, "sh", "Tobii.Configuration.exe");
            var program = Path.Combine(_folder, "Tobii.Configuration.exe");
            File.Copy("/bin/sh", shell);
            File.WriteAllText(program, $"#!{shell}\necho \"$@\" > {_folder}/args\nsleep 3\nexit 2\n");
            Process.Start("chmod", $"+x {shell} {program}").WaitForExit();

            using (var key = Registry.LocalMachine.CreateSubKey(AppPathKey))
            {
                key.SetValue("Path", _folder);
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AppPathKey, false);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void CalibrateRunsTheProgramWithItsSwitchOneAtATimeAndMapsItsExitCode()
        {
            var exits = new BlockingCollection<ConfigApplicationExitEventArgs>();
            var launcher = new ConfigApplicationLauncher();
            launcher.ApplicationExit += (sender, e) => exits.Add(e);

            Assert.True(launcher.TryLaunch(ConfigApplicationId.Calibrate));
            Assert.False(launcher.TryLaunch(ConfigApplicationId.Calibrate));

            Assert.True(exits.TryTake(out var refused, 5000));
            Assert.Equal(ConfigApplicationExitCode.AlreadyRunning, refused.ApplicationExitCode);
            Assert.True(exits.TryTake(out var exit, 20000));
            Assert.Equal(ConfigApplicationId.Calibrate, exit.ApplicationId);
            // Exit code 2 is the program's Aborted.
            Assert.Equal(ConfigApplicationExitCode.Aborted, exit.ApplicationExitCode);
            Assert.Equal("-C", File.ReadAllText(Path.Combine(_folder, "args")).Trim());
        }

        [Fact]
        public void WithoutTheProgramInstalledTheLaunchFailsWithALaunchError()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AppPathKey);
            var exits = new BlockingCollection<ConfigApplicationExitEventArgs>();
            var launcher = new ConfigApplicationLauncher();
            launcher.ApplicationExit += (sender, e) => exits.Add(e);

            Assert.False(launcher.TryLaunch(ConfigApplicationId.Calibrate));
            Assert.True(exits.TryTake(out var exit, 5000));
            Assert.Equal(ConfigApplicationExitCode.LaunchError, exit.ApplicationExitCode);
        }
    }
}
