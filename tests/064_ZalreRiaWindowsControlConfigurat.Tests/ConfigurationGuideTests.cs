using System;
using System.Linq;
using CommandLine;
using Xunit;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Calibration;
using ZalreRia.EyeAssist.Client.Contracts;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Common.Extensions;
using ZalreRia.EyeAssist.Common.Licensing;
using ZalreRia.EyeAssist.ConfigurationGuide.Models;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.Extensions;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy;
using ZalreRia.WindowsControl.ConfigurationGuide.ViewModels;

namespace ZalreRia.WindowsControl.ConfigurationGuide.Tests
{
    /// <summary>
    /// The guide's App is a WPF application, which Mono cannot load; these tests run the guide's
    /// pages in the menu as App joins them, and its command line options.
    /// </summary>
    public class ConfigurationGuideTests
    {
        /// <summary>
        /// App.ParseArguments reads -l/--launch with the guide's options and LaunchPage opens the page
        /// of that name among the guide's step names, whatever its case.
        /// </summary>
        [Fact]
        public void LaunchArgumentOpensTheGuideAtThatPage()
        {
            Assert.Equal(string.Empty, LaunchOption());
            Assert.Equal("Calibration", LaunchOption("-l", "Calibration"));

            var launch = LaunchOption("--launch", "calibration");
            var page = typeof(ConfigurationStepName).GetConstFieldValues<string>(true, null)
                .FirstOrDefault(name => name.Equals(launch, StringComparison.OrdinalIgnoreCase));
            using (var menu = new MenuBase())
            {
                menu.AddMenuItem(new MenuItem("Welcome", menu, null, null));
                menu.AddMenuItem(new MenuItem("Calibration", menu, null, null));

                menu.ShowMenu(page);

                Assert.Equal("Calibration", menu.CurrentMenuItemName);
                Assert.True(menu.IsVisible);
            }
        }

        /// <summary>
        /// The licence library (its stand-in) refuses every licence and the trial, and this computer is
        /// no OEM one: activating the trial on the Welcome page leaves no trial, and the guide goes on
        /// to the Licensing page, which asks for a licence (the library's window, which Mono cannot make
        /// for want of WPF) instead of moving on. A funded device counts as licensed and passes.
        /// </summary>
        [Fact]
        public void WithoutLicenceTrialOrFundedDeviceTheGuideStaysOnTheLicensingPage()
        {
            using (var serverManager = new NoServer())
            using (var licensingManager = new LicensingManager(serverManager))
            using (var strategy = new LicensingStrategy("Windows Control", null, licensingManager))
            using (var fundedDeviceHelper = new FundedDeviceHelper(new EyeTrackerInformation("EyeMobile Plus")))
            {
                var validator = licensingManager.CreateLicenseValidator();
                Assert.False(fundedDeviceHelper.IsFundedEyeMobileDevice());

                using (var menu = CreateGuide(validator, fundedDeviceHelper, strategy))
                {
                    menu.ShowMenu("Welcome");
                    var welcome = (WelcomeViewModel)menu.GetMenuItem("Welcome");
                    Assert.False(welcome.IsLicensed);
                    Assert.True(welcome.ActivateTrialCommand.CanExecute(null));

                    var error = Record.Exception(() => welcome.ActivateTrialCommand.Execute(null));

                    Assert.True(error == null || error is TypeLoadException);

                    Assert.False(WindowsControlTrialLicense.IsTrialActive);
                    Assert.True(welcome.ActivateTrialCommand.CanExecute(null));
                    Assert.Equal("Licensing", menu.CurrentMenuItemName);
                }

                using (var menu = CreateGuide(validator, new FundedDevice(), strategy))
                {
                    menu.ShowMenu("Welcome");
                    Assert.True(((WelcomeViewModel)menu.GetMenuItem("Welcome")).IsLicensed);
                    menu.GetMenuItem("Welcome").TransitionCommand.Execute(EyeAssist.Menus.Transitions.TransitionDirection.Next);

                    Assert.Equal("EyeTracker", menu.CurrentMenuItemName);
                }
            }
        }

        /// <summary>
        /// The start of App.InitializeMenu's guide: Welcome and Licensing both ways, then on to the eye
        /// tracker page.
        /// </summary>
        private static MenuBase CreateGuide(Tobii.Licensing.ILicenseValidator validator, IFundedDeviceHelper fundedDeviceHelper, LicensingStrategy strategy)
        {
            var menu = new MenuBase();
            menu.AddMenuItem(new WelcomeViewModel("Welcome", menu, null, null, validator, fundedDeviceHelper));
            menu.AddMenuItem(new LicensingViewModel("Licensing", menu, null, null, validator, fundedDeviceHelper, strategy));
            menu.AddMenuItem(new MenuItem("EyeTracker", menu, null, null));
            menu.AddBidirectionalTransition("Welcome", "Licensing");
            menu.AddTransition("Licensing", "EyeTracker");
            return menu;
        }

        private static string LaunchOption(params string[] args)
        {
            var options = Activator.CreateInstance(typeof(FundedDeviceHelper).Assembly.GetType("ZalreRia.WindowsControl.ConfigurationGuide.CommandLineOptions"));
            Assert.True(Parser.Default.ParseArguments(args, options));
            return (string)options.GetType().GetProperty("Launch").GetValue(options);
        }

        private sealed class EyeTrackerInformation : ILicensingInformationProvider
        {
            public EyeTrackerInformation(string model)
            {
                EyeTrackerModel = model;
            }

            public event EventHandler EyeTrackerChanged
            {
                add { }
                remove { }
            }

            public string EyeTrackerModel { get; private set; }

            public string EyeTrackerSerialNumber
            {
                get { return null; }
            }
        }

        private sealed class FundedDevice : IFundedDeviceHelper
        {
            public bool IsFundedEyeMobileDevice()
            {
                return true;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// No EyeAssist server: its endpoint is fixed, and other test assemblies host it.
        /// </summary>
        private sealed class NoServer : IServerManager
        {
            public event EventHandler<CommunicationStateChangedEventArgs> CommunicationStateChanged { add { } remove { } }

            public event EventHandler<SettingChangedEventArgs> SettingChanged { add { } remove { } }

            public event EventHandler CalibrationStarted { add { } remove { } }

            public event EventHandler<CalibrationCompletedEventArgs> CalibrationCompleted { add { } remove { } }

            public event EventHandler<EyeTrackerIdentityEventArgs> EyeTrackerChanged { add { } remove { } }

            public bool IsConnected => false;

            public string GetSetting(string name) => null;

            public void SetSetting(string name, string value) { }

            public void ClaimActiveClientStatus() { }

            public void DisclaimActiveClientStatus() { }

            public bool GetIsKeyboardOpen() => false;

            public void HideKeyboard() { }

            public void StartCalibration(CalibrationType calibrationType) { }

            public EyeTrackerIdentity GetEyeTrackerIdentity() => null;

            public void Dispose() { }
        }
    }
}
