using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommandLine;
using Xunit;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Calibration;
using ZalreRia.EyeAssist.Client.Contracts;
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
                using (var server = new InProcessServer(settingsFile))
                using (var menu = new MenuBase())
                {
                    var zoom = new ZoomViewModel("Taskbar.Zoom", menu, null, new SettingsProvider(server), null);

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
        public void ZoomSpeedChangeKeepsTheChosenDepth()
        {
            var settingsFile = Path.GetTempFileName();
            try
            {
                using (var server = new InProcessServer(settingsFile))
                using (var menu = new MenuBase())
                {
                    var zoom = new ZoomViewModel("Taskbar.Zoom", menu, null, new SettingsProvider(server), null);

                    // Speed 3 to 4 at depth 2: the duration becomes 1400*4/5 = 1120 ms.
                    zoom.ZoomSpeedValue = 4;
                    Assert.Equal(2, zoom.ZoomDepthValue);
                    Assert.Equal("1120", server.Service.GetSetting("WindowsControlStandardZoomDuration"));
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

        /// <summary>
        /// The EyeAssist server replacement's service, called in this process: its endpoint is fixed,
        /// and other test assemblies host it.
        /// </summary>
        private sealed class InProcessServer : IServerManager
        {
            public InProcessServer(string settingsFile)
            {
                Service = new EyeAssistService(settingsFile, null);
            }

            public event EventHandler<CommunicationStateChangedEventArgs> CommunicationStateChanged { add { } remove { } }

            public event EventHandler<SettingChangedEventArgs> SettingChanged;

            public event EventHandler CalibrationStarted { add { } remove { } }

            public event EventHandler<CalibrationCompletedEventArgs> CalibrationCompleted { add { } remove { } }

            public event EventHandler<EyeTrackerIdentityEventArgs> EyeTrackerChanged { add { } remove { } }

            public EyeAssistService Service { get; }

            public bool IsConnected => true;

            public string GetSetting(string name) => Service.GetSetting(name);

            /// <summary>
            /// The server tells every client of a change, the one that made it too; here the news
            /// arrives before the caller goes on, as the callback thread may have it.
            /// </summary>
            public void SetSetting(string name, string value)
            {
                var changed = Service.GetSetting(name) != value;
                Service.SetSetting(name, value);
                if (changed)
                {
                    SettingChanged?.Invoke(this, new SettingChangedEventArgs(name, value));
                }
            }

            public void ClaimActiveClientStatus() { }

            public void DisclaimActiveClientStatus() { }

            public bool GetIsKeyboardOpen() => Service.GetIsKeyboardOpen();

            public void HideKeyboard() { }

            public void StartCalibration(CalibrationType calibrationType) { }

            public EyeTrackerIdentity GetEyeTrackerIdentity() => null;

            public void Dispose() { }
        }
    }
}
