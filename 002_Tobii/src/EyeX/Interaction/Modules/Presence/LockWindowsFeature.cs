/*
 * Locks Windows after the user has been away for a configured time. While running, a presence
 * aggregator built from the default presence streams and HID input settings reports each change to
 * OnAggregatedPresence, which arms or resets a throttled delayed call to LockWindows. OnRun must
 * come before OnHalt, because halting stops the aggregator that running creates. While the
 * display-required flag is set, the lock is put off by a full timeout each time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Api.StreamSelectors;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class LockWindowsFeature : RunnableBase
    {
        private readonly IUserSettings _userSettings;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;
        /// <summary>
        /// Holds the delayed LockWindows call; presence callbacks and LockWindows itself arm or
        /// reset it.
        /// </summary>
        private readonly ThrottledInvoker _delayedLockInvoker;

        private readonly IDefaultPresenceStreamSelector _presenceStreamSelector;
        private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
        /// <summary>
        /// Created on each run with settings read at that moment, so changes to the aggregator
        /// settings apply from the next run.
        /// </summary>
        private IPresenceAggregator _presenceAggregator;

        public LockWindowsFeature(
            IUserSettings userSettings,
            IStatisticsRecorder statisticsRecorder,
            IMonitorPowerController monitorPowerController,
            IDisplayRequiredFlag displayRequiredFlag,
            ITimerFactory timerFactory,
            IDefaultPresenceStreamSelector presenceStreamSelector,
            IPresenceAggregatorFactory presenceAggregatorFactory)
            : base(null)
        {
            _userSettings = userSettings;
            _presenceAggregatorFactory = presenceAggregatorFactory;
            _presenceStreamSelector = presenceStreamSelector;
            _statisticsRecorder = statisticsRecorder;
            _monitorPowerController = monitorPowerController;
            _displayRequiredFlag = displayRequiredFlag;
            _delayedLockInvoker = new ThrottledInvoker(timerFactory);
        }

        protected override string FeatureName => "Lock windows";

        protected override Task OnRun()
        {
            this.LogDebug("Started");

            // Both HID timings are given in milliseconds; for example 5000 becomes a TimeSpan of 5
            // s.
            _presenceAggregator = _presenceAggregatorFactory.Create(
                 _presenceStreamSelector.DefaultStreams,
                new HidStatusStreamSettings()
                {
                    InputPresentToAbsentTime = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs),
                    CheckInputInterval = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs)
                },
                OnAggregatedPresence);
            _presenceAggregator.Start();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Invoked by the aggregator on every aggregated status change.
        /// </summary>
        private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
        {
            this.LogDebug($"Aggregated presence changed to {aggregatedPresenceInfo.Status}");

            // Only a clean Away arms the lock, with the timeout in seconds (for example 60 gives
            // 60 s); any other status, or an Away with an error, resets the invoker.
            if (aggregatedPresenceInfo.Status == GenericPresenceInfo.PresenceStatus.Away && !aggregatedPresenceInfo.Error)
            {
                _delayedLockInvoker.Trigger(LockWindows, TimeSpan.FromSeconds(_userSettings.Security.LockWindows.LockWindowsTimeoutS));
            }
            else
            {
                _delayedLockInvoker.Reset();
            }
        }

        protected override Task OnHalt()
        {
            this.LogDebug("Halted");
            // The invoker is reset after the aggregator stops, so no callback can re-arm a lock
            // after the halt.
            _presenceAggregator.Stop();
            _delayedLockInvoker.Reset();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs when the delay expires.
        /// </summary>
        private void LockWindows()
        {

            // While the display-required flag is set the lock is not done but re-armed for another
            // full timeout, so it is retried each period until the flag clears or presence resets
            // the invoker.
            if (_displayRequiredFlag.IsSet)
            {
                this.LogInfo("LockWindows is aborted because of ES_DISPLAY_REQUIRED");
                _delayedLockInvoker.Reset();
                _delayedLockInvoker.Trigger(LockWindows, TimeSpan.FromSeconds(_userSettings.Security.LockWindows.LockWindowsTimeoutS));
                return;
            }
            this.LogDebug("Windows is going to be locked");
            _monitorPowerController.LockWindows();
            // Records the lock with its presence origin and the timeout in seconds that led to it.
            _statisticsRecorder.Record("security.lockwindows.activated", EyeXInteractionStatisticsKeys.LockOrigin.Presence, _userSettings.Security.LockWindows.LockWindowsTimeoutS);
        }
    }
}
