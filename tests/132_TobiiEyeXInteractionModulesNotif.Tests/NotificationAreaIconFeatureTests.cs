using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Modules.NotificationArea;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon;
using Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.IO;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.UWP;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.Tests
{
    public class NotificationAreaIconFeatureTests : IDisposable
    {
        private readonly Mock<IExperienceNotifyIcon> _icon = new Mock<IExperienceNotifyIcon>();
        private readonly NotifyIconRepository _repository = new NotifyIconRepository();
        private readonly Mock<ISpinnerUpdater> _spinner = new Mock<ISpinnerUpdater>();
        private readonly Mock<ITrackingDeviceStatusProvider> _device = new Mock<ITrackingDeviceStatusProvider>();
        private readonly Mock<IEulaWatcher> _eula = new Mock<IEulaWatcher>();
        private readonly Mock<IConfirmationDialogFactory> _dialogs = new Mock<IConfirmationDialogFactory>();
        private readonly Mock<PersistentSettings> _persistent = new Mock<PersistentSettings>();
        private readonly Mock<IExperienceAppData> _appData = new Mock<IExperienceAppData>();
        private readonly string _configPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        private readonly SystemConfigurationHelper _configuration;
        private readonly NotificationAreaIconFeature _feature;

        public NotificationAreaIconFeatureTests()
        {
            _icon.SetupAllProperties();
            _eula.Setup(e => e.IsEulaAccepted).Returns(true);
            _device.Setup(d => d.EyeTrackingDeviceStatus).Returns(EyeTrackingDeviceStatus.Tracking);
            var userSettings = new Mock<IUserSettings>();
            userSettings.Setup(s => s.PersistentSettings).Returns(_persistent.Object);
            _configuration = new SystemConfigurationHelper(_configPath, new FileSystem(), Mock.Of<IThreadSleeper>());
            _userSettings = userSettings.Object;
            _feature = CreateFeature(_repository);
        }

        private readonly IUserSettings _userSettings;

        private NotificationAreaIconFeature CreateFeature(INotifyIconRepository repository) =>
            new NotificationAreaIconFeature(_icon.Object, _spinner.Object, repository, _device.Object,
                Mock.Of<ISystemLauncher>(), Mock.Of<IStatisticsRecorder>(), _configuration, _dialogs.Object,
                _userSettings, _eula.Object, _appData.Object);

        public void Dispose() => File.Delete(_configPath);

        [Fact]
        public async Task IconAndTooltipFollowTheDeviceStatus()
        {
            await _feature.Run();
            Assert.True(_icon.Object.Visible);
            Assert.Same(_repository.GetIcon("Enabled"), _icon.Object.Icon);
            Assert.Equal(LanguageResources.NotificationAreaIcon_Tooltip_Tracking, _icon.Object.Text);

            _device.Setup(d => d.EyeTrackingDeviceStatus).Returns(EyeTrackingDeviceStatus.DeviceNotConnected);
            _device.Raise(d => d.EyeTrackingDeviceStatusChanged += null, EventArgs.Empty);

            Assert.Same(_repository.GetIcon("Disabled"), _icon.Object.Icon);
            Assert.Equal(LanguageResources.NotificationAreaIcon_Tooltip_Disconnected, _icon.Object.Text);

            _device.Setup(d => d.EyeTrackingDeviceStatus).Returns(EyeTrackingDeviceStatus.Initializing);
            _device.Raise(d => d.EyeTrackingDeviceStatusChanged += null, EventArgs.Empty);
            _spinner.Verify(s => s.Start());
        }

        [Fact]
        public async Task BeforeEulaAcceptanceTheIconInvitesToGetStarted()
        {
            _eula.Setup(e => e.IsEulaAccepted).Returns(false);
            await _feature.Run();

            Assert.Same(_repository.GetIcon("GetStarted"), _icon.Object.Icon);
            Assert.Equal(LanguageResources.NotificationAreaIcon_ContextMenuItem_TryExperienceApp, _icon.Object.ContextMenuOpenAppText);

            _eula.Setup(e => e.IsEulaAccepted).Returns(true);
            _eula.Raise(e => e.EulaAcceptanceChanged += null, this, true);
            Assert.Same(_repository.GetIcon("Enabled"), _icon.Object.Icon);
        }

        [Fact]
        public async Task WithdrawingTheEulaWhileConfiguringStopsTheSpinner()
        {
            _device.Setup(d => d.EyeTrackingDeviceStatus).Returns(EyeTrackingDeviceStatus.Configuring);
            await _feature.Run();
            _spinner.Verify(s => s.Start());

            _eula.Setup(e => e.IsEulaAccepted).Returns(false);
            _eula.Raise(e => e.EulaAcceptanceChanged += null, this, false);

            _spinner.Verify(s => s.Stop());
            Assert.Same(_repository.GetIcon("GetStarted"), _icon.Object.Icon);
        }

        [Fact]
        public async Task UnknownStatusShowsTheErrorIcon()
        {
            _device.Setup(d => d.EyeTrackingDeviceStatus).Returns((EyeTrackingDeviceStatus?)null);
            await _feature.Run();

            Assert.Same(_repository.GetIcon("Disabled"), _icon.Object.Icon);
            Assert.Equal(LanguageResources.NotificationAreaIcon_Tooltip_Error, _icon.Object.Text);
        }

        [Fact]
        public async Task QuitAfterConfirmationWritesSystemQuitAndRemembersTheCheckbox()
        {
            var dialog = new Mock<IConfirmationDialog>();
            dialog.Setup(d => d.CheckboxChecked).Returns(true);
            ConfirmationDialogValues values = null;
            _dialogs.Setup(f => f.Create(It.IsAny<ConfirmationDialogValues>()))
                .Callback<ConfirmationDialogValues>(v => values = v).Returns(dialog.Object);
            await _feature.Run();

            _icon.Raise(i => i.ContextMenuQuit += null, EventArgs.Empty);
            dialog.Verify(d => d.Show());
            Assert.False(File.Exists(_configPath));

            values.ConfirmAction();

            Assert.True(_configuration.GetSystemConfiguration(out var written));
            Assert.True(written.SystemQuit);
            _persistent.VerifySet(p => p.SkipConfirmQuitDialog = true);
            // Quitting shows the configuring spinner instead of the device status.
            _spinner.Verify(s => s.Start());
        }

        [Fact]
        public async Task QuitSkipsTheDialogOnceTheUserAskedTo()
        {
            _persistent.Setup(p => p.SkipConfirmQuitDialog).Returns(true);
            await _feature.Run();

            _icon.Raise(i => i.ContextMenuQuit += null, EventArgs.Empty);

            _dialogs.Verify(f => f.Create(It.IsAny<ConfirmationDialogValues>()), Times.Never);
            Assert.True(_configuration.GetSystemConfiguration(out var written));
            Assert.True(written.SystemQuit);
        }

        [Fact]
        public async Task QuitOptionFollowsTheAppDataKeyOnlyWhenPresent()
        {
            _icon.Object.HasQuitOption = true;
            _appData.Setup(a => a.LocalSettingsValues).Returns(new Dictionary<string, object>());
            await _feature.Run();
            Assert.True(_icon.Object.HasQuitOption);

            _appData.Setup(a => a.LocalSettingsValues).Returns(new Dictionary<string, object> { { "HasQuitOption", false } });
            _appData.Raise(a => a.DataChanged += null, _appData.Object, null);
            Assert.False(_icon.Object.HasQuitOption);
        }

        [Fact]
        public async Task HaltHidesTheIconAndReleasesTheIcons()
        {
            var repository = new Mock<INotifyIconRepository>();
            var feature = CreateFeature(repository.Object);
            await feature.Run();
            await feature.Halt();

            Assert.False(_icon.Object.Visible);
            _spinner.Verify(s => s.Stop());
            repository.Verify(r => r.ClearCache());
        }
    }

    public class SpinnerUpdaterTests
    {
        [Fact]
        public void SpinnerCyclesThroughTwelveFramesAndStops()
        {
            var icon = new Mock<IExperienceNotifyIcon>();
            icon.SetupAllProperties();
            var repository = new NotifyIconRepository();
            TimerCallback tick = null;
            var timer = new Mock<ITimer>();
            var timers = new Mock<ITimerFactory>();
            timers.Setup(f => f.Create(It.IsAny<TimerCallback>(), null, TimeSpan.Zero, It.IsAny<TimeSpan>()))
                .Callback<TimerCallback, object, TimeSpan, TimeSpan>((c, s, d, p) => tick = c)
                .Returns(timer.Object);
            var spinner = new SpinnerUpdater(icon.Object, repository, timers.Object);

            spinner.Start();
            spinner.Start();
            timers.Verify(f => f.Create(It.IsAny<TimerCallback>(), null, TimeSpan.Zero, It.IsAny<TimeSpan>()), Times.Once);

            var frames = new List<Icon>();
            for (var i = 0; i < 13; i++)
            {
                tick(null);
                frames.Add(icon.Object.Icon);
            }
            Assert.Same(repository.GetIcon("Spinner_1"), frames[0]);
            Assert.Same(repository.GetIcon("Spinner_12"), frames[11]);
            Assert.Same(repository.GetIcon("Spinner_1"), frames[12]);

            spinner.Stop();
            timer.Verify(t => t.Dispose());
        }

        [Fact]
        public void ATickThatRunsAfterStopLeavesTheStatusIcon()
        {
            var icon = new Mock<IExperienceNotifyIcon>();
            icon.SetupAllProperties();
            var repository = new NotifyIconRepository();
            TimerCallback tick = null;
            var timers = new Mock<ITimerFactory>();
            timers.Setup(f => f.Create(It.IsAny<TimerCallback>(), null, TimeSpan.Zero, It.IsAny<TimeSpan>()))
                .Callback<TimerCallback, object, TimeSpan, TimeSpan>((c, s, d, p) => tick = c)
                .Returns(Mock.Of<ITimer>());
            var spinner = new SpinnerUpdater(icon.Object, repository, timers.Object);

            spinner.Start();
            spinner.Stop();
            icon.Object.Icon = repository.GetIcon("Enabled");
            tick(null);

            Assert.Same(repository.GetIcon("Enabled"), icon.Object.Icon);
        }
    }
}
