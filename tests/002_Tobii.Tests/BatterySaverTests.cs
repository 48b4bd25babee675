using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Modules.BatterySaver;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.Tests
{
    public class BatterySaverTests
    {
        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider _store = new InMemorySettingsProvider();
            public ISettingsProvider[] CreatePrioritizedProviders() => new[] { _store };
        }

        /// <summary>
        /// The power status stream; the test sends the statuses.
        /// </summary>
        private sealed class PowerStream : IStream<PowerStatus>, IPublisher<PowerStatus>
        {
            private IReceiver<PowerStatus> _receiver;
            public IPublisher<PowerStatus> Publisher => this;
            public Task<bool> Attach(IReceiver<PowerStatus> receiver) { _receiver = receiver; return Task.FromResult(true); }
            public bool Detach(IReceiver<PowerStatus> receiver) { _receiver = null; return true; }
            public void Send(PowerSource source, int level) => _receiver.Send(new PowerStatus { PowerSource = source, BatteryLevel = level }).GetAwaiter().GetResult();
        }

        private sealed class SaverMode : IBatterySaverModeHandler
        {
            public bool On { get; private set; }
            public void StartBatterySaverMode() => On = true;
            public void StopBatterySaverMode() => On = false;
            public void AddIgnoreFlag(BatterySaverIgnore ignoreFlag) { }
            public void RemoveIgnoreFlag(BatterySaverIgnore ignoreFlag) { }
        }

        private sealed class Notifications : INotificationLauncher
        {
            public readonly List<NotificationType> Shown = new List<NotificationType>();
            public bool ShowNotification(NotificationType notificationType) { Shown.Add(notificationType); return true; }
        }

        private sealed class Statistics : IRecordStatistics
        {
            public readonly List<string> Keys = new List<string>();
            public void Record(string key, params object[] arguments) => Keys.Add(key);
        }

        private readonly UserSettings _settings = new UserSettings(new Providers());
        private readonly PowerStream _power = new PowerStream();
        private readonly SaverMode _mode = new SaverMode();
        private readonly Notifications _notifications = new Notifications();
        private readonly BatterySaverFeature _feature;

        public BatterySaverTests()
        {
            _settings.BatterySaver.Threshold = 20;
            _feature = new BatterySaverFeature(_power, _settings, _mode, _notifications, new Statistics());
            _feature.Run().GetAwaiter().GetResult();
        }

        [Fact]
        public void TurnsBatterySaverOnAtTheThresholdOnBatteryAndOffWhenPowerReturns()
        {
            _power.Send(PowerSource.Offline, 50);
            Assert.False(_mode.On);

            _power.Send(PowerSource.Offline, 20);
            Assert.True(_mode.On);
            Assert.True(_settings.BatterySaver.Activated);

            _power.Send(PowerSource.Online, 20);
            Assert.False(_mode.On);
            Assert.False(_settings.BatterySaver.Activated);
        }

        [Fact]
        public void WarnsOncePerDischargeOnePointAboveTheThreshold()
        {
            _power.Send(PowerSource.Offline, 22);
            Assert.Empty(_notifications.Shown);

            _power.Send(PowerSource.Offline, 21);
            _power.Send(PowerSource.Offline, 21);
            Assert.Equal(new[] { NotificationType.BatterySaverActive }, _notifications.Shown.ToArray());
            Assert.False(_mode.On);

            _power.Send(PowerSource.Online, 21);
            _power.Send(PowerSource.Offline, 21);
            Assert.Equal(2, _notifications.Shown.Count);
        }
    }
}
