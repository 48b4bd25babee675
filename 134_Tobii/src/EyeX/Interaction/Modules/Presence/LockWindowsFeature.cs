/*
 * Locks the Windows session once the user has been absent for a configured number of seconds. On
 * run it builds a presence aggregator from the default presence streams and the input-timing
 * settings, and each aggregated presence change either schedules LockWindows through a throttled
 * invoker or cancels it. If a display-required request is active when the delay ends, the lock is
 * put off by another full timeout. Halting stops the aggregator and cancels any pending lock.
 */
using System;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Timing;
using PowerManagementNativeMethods = Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class LockWindowsFeature : RunnableBase
    {
        private readonly IUserSettings _userSettings;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly PowerManagementNativeMethods.IDisplayRequiredFlag _displayRequiredFlag;
        /// <summary>
        /// Holds the pending lock. Reset cancels it when presence returns, on halt, and before each
        /// postponement.
        /// </summary>
        private readonly ThrottledInvoker _delayedLockInvoker;

        private readonly IDefaultPresenceStreamSelector _presenceStreamSelector;
        private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
        private IPresenceAggregator _presenceAggregator;

        public LockWindowsFeature(
            IUserSettings userSettings,
            IStatisticsRecorder statisticsRecorder,
            IMonitorPowerController monitorPowerController,
            PowerManagementNativeMethods.IDisplayRequiredFlag displayRequiredFlag,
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

        protected override void OnRun()
        {
            this.LogDebug("Started");

            // A new aggregator is created on each run from the settings read at that moment, with
            // the millisecond settings converted to TimeSpan.
            _presenceAggregator = _presenceAggregatorFactory.Create(
                _presenceStreamSelector.DefaultStreams,
                new HidStatusProviderData
                {
                    InputPresentToAbsentTime =
                        TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs),
                    CheckInputInterval =
                        TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs)
                },
                OnAggregatedPresence);

            _presenceAggregator.Start();
        }

        private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
        {
            this.LogDebug($"Aggregated presence changed to {aggregatedPresenceInfo.Status}");

            // Only a clean Absent schedules the lock; Present, or Absent with the error flag set,
            // cancels any pending one. The timeout is read on each trigger, so a changed setting
            // applies to the next absence. Example: with 30 s, an absence at t locks at t+30
            // unless presence comes back first.
            if (aggregatedPresenceInfo.Status == GenericPresenceInfo.PresenceStatus.Absent && !aggregatedPresenceInfo.Error)
            {
                _delayedLockInvoker.Trigger(LockWindows, TimeSpan.FromSeconds(_userSettings.Security.LockWindows.LockWindowsTimeoutS));
            }
            else
            {
                _delayedLockInvoker.Reset();
            }
        }

        protected override void OnHalt()
        {
            this.LogDebug("Halted");
            _presenceAggregator.Stop();
            _delayedLockInvoker.Reset();
        }

        /// <summary>
        /// If the display-required flag is set when the delay ends, this method re-arms itself for
        /// another full timeout instead of locking; with 30 s, the next check comes 30 s later.
        /// Otherwise it locks the workstation and records the lock origin and the timeout used.
        /// </summary>
        private void LockWindows()
        {
            if (_displayRequiredFlag.IsSet)
            {
                this.LogInfo("LockWindows is aborted because of ES_DISPLAY_REQUIRED");
                _delayedLockInvoker.Reset();
                _delayedLockInvoker.Trigger(LockWindows, TimeSpan.FromSeconds(_userSettings.Security.LockWindows.LockWindowsTimeoutS));
                return;
            }

            this.LogDebug("Windows is going to be locked");
            _monitorPowerController.LockWindows();
            _statisticsRecorder.Record("security.lockwindows.activated",
                EyeXInteractionStatisticsKeys.LockOrigin.LockWindowsFeature,
                _userSettings.Security.LockWindows.LockWindowsTimeoutS);
        }
    }
}
