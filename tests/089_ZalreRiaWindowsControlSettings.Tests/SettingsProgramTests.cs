using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using CommandLine;
using Xunit;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Applet;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Server;
using ZalreRia.SharedComponents.Application;
using ZalreRia.WindowsControl.Settings.Utilities;
using ZalreRia.WindowsControl.Settings.ViewModels.Taskbar;

namespace ZalreRia.WindowsControl.Settings.Tests
{
    /// <summary>
    /// The settings program's App is a WPF application, which Mono cannot load; these tests run its
    /// jobs through the parts the App joins: its command line options with the single-instance
    /// forwarding, a settings page with the EyeAssist server replacement, and the keyboard layout files.
    /// </summary>
    public class SettingsProgramTests
    {
        [Fact]
        public void ExitGivenToASecondInstanceShutsTheRunningOneDown()
        {
            var name = "ZalreRia.WindowsControl.Settings_Test_" + Guid.NewGuid().ToString("N");
            var running = new SettingsInstance();
            var exitCode = -1;
            var thread = new Thread(() => exitCode = running.RunAsSingleInstance(name, new string[0])) { IsBackground = true };
            thread.Start();
            Assert.True(running.IsRunning.Wait(TimeSpan.FromSeconds(10)));

            var second = new SettingsInstance();
            Assert.Equal(0, second.RunAsSingleInstance(name, new[] { "--exit" }));

            Assert.True(thread.Join(TimeSpan.FromSeconds(10)));
            Assert.Equal(0, exitCode);
            Assert.False(second.IsRunning.IsSet);
        }

        [Fact]
        public void ZoomPageStoresSpeedAndDurationsOnTheEyeAssistServer()
        {
            var settingsFile = Path.GetTempFileName();
            try
            {
                using (var server = HostServer(settingsFile))
                using (var serverManager = new ServerManager(new TestLog(), "WindowsControlSettings", new EyeAssistServiceCallback()))
                using (var menu = new MenuBase())
                {
                    WaitUntil(() => serverManager.IsConnected);
                    var zoom = new ZoomViewModel("Taskbar.Zoom", menu, null, new SettingsProvider(serverManager), null);

                    // The defaults (velocity 4, duration 1400 ms) read back as speed 3, depth 2.
                    Assert.Equal(3, zoom.ZoomSpeedValue);
                    Assert.Equal(2, zoom.ZoomDepthValue);

                    zoom.ZoomDepthValue = 4;
                    Assert.Equal("1750", server.Service.GetSetting("WindowsControlStandardZoomDuration"));
                    Assert.Equal("3500", server.Service.GetSetting("WindowsControlHighPrecisionZoomDuration"));
                    Assert.Equal("False", server.Service.GetSetting("WindowsControlBypassZoom"));

                    zoom.ZoomSpeedValue = 1;
                    zoom.ZoomDepthValue = 0;
                    Assert.Equal("2", server.Service.GetSetting("WindowsControlStandardScalingVelocity"));
                    Assert.Equal("1.6", server.Service.GetSetting("WindowsControlHighPrecisionScalingVelocity"));
                    Assert.Equal("2100", server.Service.GetSetting("WindowsControlStandardZoomDuration"));
                    Assert.Equal("True", server.Service.GetSetting("WindowsControlBypassZoom"));
                    Assert.Contains("WindowsControlStandardZoomDuration=2100", File.ReadAllLines(settingsFile));
                }
            }
            finally
            {
                File.Delete(settingsFile);
            }
        }

        [Fact]
        public void KeyboardLayoutListReadsTheLayoutFilesBesideWindowsControl()
        {
            // The keyboard page lists the layouts in Windows Control's installation folder.
            var layouts = KeyboardLayoutManager.GetAllKeyboardLayouts(new WindowsControlApplication().DirectoryLocation).ToList();

            var englishLayout = Assert.Single(layouts, path => Path.GetFileName(path) == "en_US.kbd");
            Assert.Equal("English " + Environment.NewLine + "(United States)", KeyboardLayoutManager.GetKeyboardLayoutFriendlyName(englishLayout));

            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Empty(KeyboardLayoutManager.GetAllKeyboardLayouts(folder));
            Directory.CreateDirectory(Path.Combine(folder, "KeyboardLayouts"));
            try
            {
                var broken = Path.Combine(folder, "KeyboardLayouts", "sv_SE.kbd");
                File.WriteAllText(broken, "<Keyboard>");
                File.WriteAllText(Path.Combine(folder, "KeyboardLayouts", "notes.txt"), "<Keyboard />");

                Assert.Equal(new[] { broken }, KeyboardLayoutManager.GetAllKeyboardLayouts(folder));
                Assert.Equal(string.Empty, KeyboardLayoutManager.GetKeyboardLayoutFriendlyName(broken));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The server's endpoint is fixed; another test assembly may hold it for a moment.
        /// </summary>
        private static EyeAssistServer HostServer(string settingsFile)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    return new EyeAssistServer(settingsFile);
                }
                catch (CommunicationException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(500);
                }
            }
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// The settings program's single-instance part as App has it: arguments of later instances
        /// arrive through the dispatcher and are parsed with the program's options; --exit shuts it down.
        /// </summary>
        private sealed class SettingsInstance : ISingleInstanceApplication
        {
            private readonly ManualResetEventSlim _shutdown = new ManualResetEventSlim();

            public ManualResetEventSlim IsRunning { get; } = new ManualResetEventSlim();

            public void ProcessArguments(bool isForwarding, string[] args)
            {
                var options = Activator.CreateInstance(typeof(EyeAssistServiceCallback).Assembly.GetType("ZalreRia.WindowsControl.Settings.CommandLineOptions"));
                if (Parser.Default.ParseArguments(args, options) && (bool)options.GetType().GetProperty("Shutdown").GetValue(options))
                {
                    Shutdown();
                }
            }

            public void InitializeArgumentInputDispatching(ArgumentInputDispatcher dispatcher)
            {
                dispatcher.ArgumentInputReceived += (sender, e) => ProcessArguments(true, e.Arguments.ToArray());
                dispatcher.Open();
            }

            public int Run()
            {
                IsRunning.Set();
                _shutdown.Wait();
                return 0;
            }

            public void Shutdown()
            {
                _shutdown.Set();
            }
        }

        private sealed class TestLog : ILog
        {
            public void Debug(string message)
            {
            }

            public void Info(string message)
            {
            }

            public void Warn(string message, Exception exception = null)
            {
            }

            public void Error(string message, Exception exception = null)
            {
            }
        }
    }
}
