/*
 * Locks the workstation after the user has been away for a configured number of seconds. While
 * running, it listens for aggregated presence: an Away value starts or restarts a throttled timer,
 * and any other value cancels it. When the timer fires, the lock is postponed while the
 * display-required flag is set; otherwise the session is locked and a statistic is recorded.
 * Halting unsubscribes and cancels any pending lock.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class LockWindowsFeature : RunnableBase
    {
        protected override string FeatureName { get { return "Lock windows"; } }

        private readonly IUserSettings _userSettings;
        private readonly IPresenceAggregator _presenceAggregator;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;
        private readonly ThrottledInvoker _delayedLockInvoker;
        private UserPresenceStatus _currentPresence;

        public LockWindowsFeature(
            IUserSettings userSettings,
            IPresenceAggregator presenceAggregator,
            IStatisticsRecorder statisticsRecorder,
            IMonitorPowerController monitorPowerController,
            IDisplayRequiredFlag displayRequiredFlag,
            ITimerFactory timerFactory)
            : base(null)
        {
            _userSettings = userSettings;
            _presenceAggregator = presenceAggregator;
            _statisticsRecorder = statisticsRecorder;
            _monitorPowerController = monitorPowerController;
            _displayRequiredFlag = displayRequiredFlag;
            _delayedLockInvoker = new ThrottledInvoker(timerFactory);
        }

        protected override void OnRun()
        {
            this.WriteToLogDebug($"Started");
            _presenceAggregator.AggregatedPresence += OnAggregatorPresenceChanged;
        }

        protected override void OnHalt()
        {
            this.WriteToLogDebug($"Halted");
            _presenceAggregator.AggregatedPresence -= OnAggregatorPresenceChanged;
            // Reset comes after unsubscribing so no new event can re-arm the timer and no pending
            // lock fires after halt.
            _delayedLockInvoker.Reset();
        }

        private void OnAggregatorPresenceChanged(object sender, GenericPresence.GenericPresenceStatus aggregatedPresence)
        {
            this.WriteToLogDebug($"User aggregated presence changed to {aggregatedPresence}");
            // Values with no mapping become Unknown, which cancels the timer just like any
            // non-Away status.
            _currentPresence = GenericPresence.ToUserPresenceStatus(aggregatedPresence) ?? UserPresenceStatus.Unknown;
            if (_currentPresence == UserPresenceStatus.Away)
            {
                // The setting is in seconds: 30 gives 30000 ms. RestartDelayIfAlreadyRunning makes
                // repeated Away events restart the full countdown.
                _delayedLockInvoker.Trigger(LockWindows, _userSettings.Security.LockWindows.LockWindowsTimeoutS * 1000, TriggerMethod.RestartDelayIfAlreadyRunning);
            }
            else
            {
                _delayedLockInvoker.Reset();
            }
        }

        private void LockWindows()
        {
            // Re-arms with the full timeout, so the lock is retried every period until the flag is
            // cleared or presence returns.
            if (_displayRequiredFlag.IsSet)
            {
                this.LogInfo("LockWindows is aborted because of ES_DISPLAY_REQUIRED");
                _delayedLockInvoker.Reset();
                _delayedLockInvoker.Trigger(LockWindows, _userSettings.Security.LockWindows.LockWindowsTimeoutS*1000, TriggerMethod.RestartDelayIfAlreadyRunning);
            }
            else
            {
                this.WriteToLogDebug($"Windows is going to be locked");
                _monitorPowerController.LockWindows();
                // The statistic carries the timeout in seconds that was in effect.
                _statisticsRecorder.Record("security.lockwindows.activated", EyeXInteractionStatisticsKeys.LockOrigin.Presence, _userSettings.Security.LockWindows.LockWindowsTimeoutS);
            }
        }

        private void WriteToLogDebug(string message)
        {
            this.LogDebug(nameof(LockWindowsFeature) + " - " + message);
        }
    }
}
