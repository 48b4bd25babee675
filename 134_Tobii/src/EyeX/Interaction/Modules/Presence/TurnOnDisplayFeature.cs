/*
 * Turns the monitor back on when the aggregated presence reports the user as Present while the
 * display is off. A power watcher handler caches whether the display is lit, and a presence
 * handler reads that cache before asking the monitor power controller to turn the display on. Each
 * turn-on is recorded in statistics and may show a toast notification. OnRun seeds the power state
 * before subscribing, and OnHalt unsubscribes both handlers.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Core.Presence.GenericPresence;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class TurnOnDisplayFeature : RunnableBase
    {
        private const string TurnOnMonitorActivatedStatisticsKey = "powerpresence.turnonmonitor.activated";

        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly IPresenceAggregator _presenceAggregator;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly INotificationLauncher _notificationLauncher;
        private readonly IUserSettings _userSettings;

        /// <summary>
        /// Only DisplayTurnedOff lets TurnOnMonitor act; OnMonitorDisplayStateStatusChanged writes
        /// this field and the presence handler reads it.
        /// </summary>
        private PowerState _currentPowerState;
        private readonly object _presentChangedLock = new object();
        private UserPresenceStatus _presenceState;
        private readonly object _powerStatusLock = new object();

        public TurnOnDisplayFeature(IPowerSettingsWatcher powerSettingsWatcher,
            IPresenceAggregator presenceAggregator,
            IStatisticsRecorder statisticsRecorder, 
            IMonitorPowerController monitorPowerController,
            INotificationLauncher notificationLauncher,
            IUserSettings userSettings)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
            _presenceAggregator = presenceAggregator;
            _statisticsRecorder = statisticsRecorder;
            _monitorPowerController = monitorPowerController;
            _notificationLauncher = notificationLauncher;
            _userSettings = userSettings;
        }

        protected override string FeatureName => "Turn on display";

        protected override void OnRun()
        {
            // This default is replaced at once by the next call, which reads the watcher's current
            // state synchronously so the cache is correct before events arrive.
            _currentPowerState = PowerState.Lit;
            OnMonitorDisplayStateStatusChanged(_powerSettingsWatcher.MonitorDisplayState);
            _presenceAggregator.AggregatedPresence += OnAggregatedPresenceChanged;
            _powerSettingsWatcher.MonitorDisplayStateChanged += OnMonitorDisplayStateStatusChanged;
        }

        protected override void OnHalt()
        {
            _presenceAggregator.AggregatedPresence -= OnAggregatedPresenceChanged;
            _powerSettingsWatcher.MonitorDisplayStateChanged -= OnMonitorDisplayStateStatusChanged;
        }

        /// <summary>
        /// Only a Present status leads to an action; Away and Unknown are recorded and otherwise
        /// ignored.
        /// </summary>
        private void OnAggregatedPresenceChanged(object sender, GenericPresenceStatus aggregatedPresence)
        {
            lock (_presentChangedLock)
            {
                // A presence that maps to no user status (a null result) is stored as Unknown.
                _presenceState = aggregatedPresence.ToUserPresenceStatus() ?? UserPresenceStatus.Unknown;
                switch (_presenceState)
                {
                    case UserPresenceStatus.Away:
                        break;
                    case UserPresenceStatus.Present:
                        TurnOnMonitor();
                        break;
                    case UserPresenceStatus.Unknown:
                        break;
                    default:
                        // Reached only by a UserPresenceStatus value outside the three handled
                        // ones.
                        throw new System.ArgumentOutOfRangeException(nameof(_presenceState), _presenceState, null);
                }
            }
        }

        /// <summary>
        /// Any state other than On, Dimmed included, is stored as DisplayTurnedOff and logged as
        /// "Off", so a Present user also brings a dimmed display back.
        /// </summary>
        private void OnMonitorDisplayStateStatusChanged(MonitorDisplayState monitorDisplayState)
        {
            lock (_powerStatusLock)
            {
                var status = monitorDisplayState == MonitorDisplayState.On ? "On" : "Off";
                this.LogDebug("Monitor Power Status changed to " + status);
                _currentPowerState = monitorDisplayState == MonitorDisplayState.On ? PowerState.Lit : PowerState.DisplayTurnedOff;
            }
        }

        /// <summary>
        /// Returns early unless the cached state is DisplayTurnedOff, so a lit display is never
        /// turned on again and no statistic is recorded.
        /// </summary>
        private void TurnOnMonitor()
        {
            if (_currentPowerState != PowerState.DisplayTurnedOff)
            {
                return;
            }

            this.LogInfo($"Turn on monitor called in power state {_currentPowerState}");

            _monitorPowerController.TurnOnMonitor();

            // The toast is shown on each turn-on while the persisted flag is false; this class
            // only reads the flag.
            if (!_userSettings.PersistentSettings.TurnOnScreenToastShown)
            {
                _notificationLauncher.ShowNotification(NotificationType.TurnOnScreenToast);
            }

            _statisticsRecorder.Record(TurnOnMonitorActivatedStatisticsKey);
        }
    }
}
