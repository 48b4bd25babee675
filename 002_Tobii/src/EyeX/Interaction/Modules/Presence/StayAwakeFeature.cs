/*
 * Keeps the monitor awake while the user is present, the display is on and the session is
 * unlocked. Three event sources update shared state under _lock and then call
 * RefreshStayAwakeStatus: the presence aggregator, display power changes and session lock changes.
 * RefreshStayAwakeStatus picks an action, stores it in a single slot and signals an
 * AutoResetEvent. A background task waits on that event and calls StartKeepAwake or StopKeepAwake
 * on the monitor power controller. OnRun must start this worker before any action is triggered.
 * OnHalt unsubscribes first and then sends Abort to end it.
 */
using Tobii.EyeX.Interaction.Foundation;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Streaming.Api.StreamSelectors;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class StayAwakeFeature : RunnableBase
    {
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly IUserSettings _userSettings;
        private readonly ISessionWatcher _sessionWatcher;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IStatisticsRecorderScheduler _statisticsRecorderScheduler;

        /// <summary>
        /// Only the worker task changes this after OnRun resets it. It makes repeated Start or Stop
        /// requests no-ops.
        /// </summary>
        private bool _keepAwakeIsActive;
        private bool _monitorIsOn;
        private bool _sessionIsLocked;
        private Task _startStopStayAwakeThread;
        /// <summary>
        /// Auto-reset, so each Set wakes the worker once. If several actions are triggered before
        /// it wakes, only the last value stored in _keepAwakeAction is performed.
        /// </summary>
        private readonly AutoResetEvent _triggerStartStopKeepAwake = new AutoResetEvent(false);
        private KeepAwakeAction _keepAwakeAction;
        private readonly IDefaultPresenceStreamSelector _presenceStreamSelector;
        private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
        private IPresenceAggregator _presenceAggregator;
        /// <summary>
        /// Null until the aggregator first reports. Until then, refresh makes no start or stop
        /// decision for an unlocked session with the monitor on.
        /// </summary>
        private AggregatedPresenceInfo? _aggregatedPresenceInfo;
        private readonly object _lock = new object();

        public StayAwakeFeature(
            IMonitorPowerController monitorPowerController,
            IPowerSettingsWatcher powerSettingsWatcher,
            IUserSettings userSettings,
            ISessionWatcher sessionWatcher,
            IStatisticsRecorder statisticsRecorder,
            IStatisticsRecorderScheduler statisticsRecorderScheduler,
            IDefaultPresenceStreamSelector presenceStreamSelector,
            IPresenceAggregatorFactory presenceAggregatorFactory)
            : base(snoozeHandler: null)
        {
            _presenceStreamSelector = presenceStreamSelector;
            _presenceAggregatorFactory = presenceAggregatorFactory;
            _monitorPowerController = monitorPowerController;
            _powerSettingsWatcher = powerSettingsWatcher;
            _userSettings = userSettings;
            _sessionWatcher = sessionWatcher;
            _statisticsRecorder = statisticsRecorder;
            _statisticsRecorderScheduler = statisticsRecorderScheduler;
        }

        protected override string FeatureName
        {
            get { return "Stay awake"; }
        }

        protected override Task OnRun()
        {
            _keepAwakeIsActive = false;
            // The worker is started before the aggregator and event subscriptions, so it is
            // already waiting when the first action is triggered.
            _startStopStayAwakeThread = new Task(PerformKeepAwakeAction);
            _startStopStayAwakeThread.Start();
            _aggregatedPresenceInfo = null;

            _presenceAggregator = _presenceAggregatorFactory.Create(
                _presenceStreamSelector.DefaultStreams,
                new HidStatusStreamSettings
                {
                    InputPresentToAbsentTime = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs),
                    CheckInputInterval = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs),
                },
                OnAggregatedPresence);

            _presenceAggregator.Start();

            _sessionWatcher.SessionIsLockedChanged += SessionWatcherOnSessionIsLockedChanged;
            // The current state is read right after subscribing, so refresh starts from real
            // values rather than defaults.
            _sessionIsLocked = _sessionWatcher.SessionIsLocked;

            _powerSettingsWatcher.MonitorDisplayStateChanged += OnMonitorDisplayStateStatusChanged;
            // Dimmed counts as not on here. The change handler, however, ignores Dimmed and keeps
            // the previous value.
            _monitorIsOn = _powerSettingsWatcher.MonitorDisplayState == MonitorDisplayState.On;

            // Sets how often an activation may be recorded. TryRecordToStatistics checks this
            // interval before each record.
            _statisticsRecorderScheduler.EnableForKey("powerpresence.stayawake.activated", TimeSpan.FromMinutes(_userSettings.Presence.StayAwake.StayAwakeStatisticsRecordingIntervalMinutes), null);

            // Evaluates the initial state. With presence still unknown, this only issues a Stop
            // when the monitor is off or the session is locked.
            RefreshStayAwakeStatus();

            return Task.CompletedTask;
        }

        private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
        {
            lock (_lock)
            {
                this.LogDebug($"Aggregated presence updated to {aggregatedPresenceInfo.Status}");
                _aggregatedPresenceInfo = aggregatedPresenceInfo;
                RefreshStayAwakeStatus();
            }
        }

        protected override Task OnHalt()
        {
            // Event sources are detached before Abort is queued, so later events stop overwriting
            // the pending action.
            _statisticsRecorderScheduler.DisableForKey("powerpresence.stayawake.activated");

            _presenceAggregator.Stop();

            _powerSettingsWatcher.MonitorDisplayStateChanged -= OnMonitorDisplayStateStatusChanged;
            _sessionWatcher.SessionIsLockedChanged -= SessionWatcherOnSessionIsLockedChanged;

            lock (_lock)
            {
                TriggerKeepAwakeAction(KeepAwakeAction.Abort);
                // Waits at most 100 ms for the worker to stop keep-awake and exit. The method
                // returns regardless of the outcome.
                _startStopStayAwakeThread.Wait(100);
            }

            return Task.CompletedTask;
        }

        private void RefreshStayAwakeStatus()
        {
            // The checks run in priority order: monitor off, then locked, then unknown presence,
            // then the presence status. For example, with the monitor on, the session unlocked and
            // the status Away, the result is Stop.
            lock (_lock)
            {
                if (!_monitorIsOn)
                {
                    this.LogDebug("Monitor powered is off, stop keep awake if active");
                    TriggerKeepAwakeAction(KeepAwakeAction.Stop);
                    return;
                }

                if (_sessionIsLocked)
                {
                    this.LogDebug("Session is locked, stop keep awake if active");
                    TriggerKeepAwakeAction(KeepAwakeAction.Stop);
                    return;
                }

                if (!_aggregatedPresenceInfo.HasValue)
                {
                    this.LogDebug("User status has not been received, do nothing");
                    return;
                }

                // A presence report flagged as an error is treated like Away, so keep-awake is
                // stopped rather than started.
                if (_aggregatedPresenceInfo.Value.Status == GenericPresenceInfo.PresenceStatus.Away || 
                    _aggregatedPresenceInfo.Value.Error)
                {
                    this.LogDebug($"User is {_aggregatedPresenceInfo.Value.Status}, stop keep awake if active");
                    TriggerKeepAwakeAction(KeepAwakeAction.Stop);
                }
                else
                {
                    this.LogDebug($"User presence is {_aggregatedPresenceInfo.Value.Status}, start keep awake if not already active");
                    TriggerKeepAwakeAction(KeepAwakeAction.Start);
                }
            }
        }

        private void TriggerKeepAwakeAction(KeepAwakeAction action)
        {
            // The action is written before Set so the woken worker reads it.
            _keepAwakeAction = action;
            _triggerStartStopKeepAwake.Set();
        }

        private void PerformKeepAwakeAction()
        {
            while (true)
            {
                // The worker blocks here between actions. Each signal handles exactly one read of
                // the current action.
                _triggerStartStopKeepAwake.WaitOne();
                switch (_keepAwakeAction)
                {
                    case KeepAwakeAction.None:
                        break;
                    case KeepAwakeAction.Start:
                        StartStayAwake();
                        break;
                    case KeepAwakeAction.Stop:
                        StopStayAwake();
                        break;
                    // Abort stops keep-awake like Stop, then returns, which ends the worker task.
                    case KeepAwakeAction.Abort:
                        StopStayAwake();
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void StartStayAwake()
        {
            // Start is idempotent: repeated presence updates while already active call nothing on
            // the controller.
            if (_keepAwakeIsActive)
            {
                return;
            }

            this.LogInfo("Start keep awake");
            // Statistics are recorded only on a real transition to active, and at most once per
            // configured interval.
            TryRecordToStatistics();
            _monitorPowerController.StartKeepAwake();
            _keepAwakeIsActive = true;
        }

        private void StopStayAwake()
        {
            if (!_keepAwakeIsActive)
            {
                return;
            }

            this.LogInfo("Stop keep awake");
            _monitorPowerController.StopKeepAwake();
            _keepAwakeIsActive = false;
        }

        private void TryRecordToStatistics()
        {
            // Skips recording until the interval set in OnRun has passed since the last recorded
            // time.
            if (!_statisticsRecorderScheduler.HasIntervalExpiredForKey("powerpresence.stayawake.activated"))
            {
                return;
            }

            _statisticsRecorder.Record("powerpresence.stayawake.activated");
            _statisticsRecorderScheduler.SetLastRecordingTimeForKey("powerpresence.stayawake.activated");
        }

        private void OnMonitorDisplayStateStatusChanged(MonitorDisplayState monitorDisplayState)
        {
            lock (_lock)
            {
                // Dimmed changes nothing. The feature keeps its current monitor state and action
                // until the display is fully on or off.
                if (monitorDisplayState == MonitorDisplayState.Dimmed)
                {
                    return;
                }

                var stateAsString = (monitorDisplayState == MonitorDisplayState.On) ? "On" : "Off";
                this.LogDebug("DisplayStateSettingsWatcherOnMonitorDisplayStateChanged to " + stateAsString);

                _monitorIsOn = (monitorDisplayState == MonitorDisplayState.On);

                RefreshStayAwakeStatus();
            }
        }

        private void SessionWatcherOnSessionIsLockedChanged(object sender, bool b)
        {
            lock (_lock)
            {
                this.LogDebug($"SessionWatcherOnSessionIsLockedChanged to {b}");
                // The new lock state is applied and re-evaluated under the same lock that presence
                // updates use.
                _sessionIsLocked = b;
                RefreshStayAwakeStatus();
            }
        }

        private enum KeepAwakeAction
        {
            None,
            Start,
            Stop,
            Abort
        }
    }
}
