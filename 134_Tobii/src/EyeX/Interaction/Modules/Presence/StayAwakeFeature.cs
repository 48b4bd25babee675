/*
 * Keeps the display from sleeping while the monitor is on, the session is unlocked and the user is
 * not reported Away. Event handlers from the presence aggregator, session watcher and power
 * settings watcher update cached state under one lock and re-evaluate it. The decision is handed
 * to a single background task through a shared action field and an AutoResetEvent, and that task
 * alone calls the monitor power controller. Activations are counted in statistics at most once per
 * configured interval. OnRun must come before OnHalt, because OnHalt waits on the task that OnRun
 * creates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Presence.GenericPresence;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class StayAwakeFeature : RunnableBase
    {
        private const string StayAwakeActivatedStatisticsKey = "powerpresence.stayawake.activated";

        private readonly IPresenceAggregator _presenceAggregator;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly IUserSettings _userSettings;
        private readonly ISessionWatcher _sessionWatcher;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IStatisticsRecorderScheduler _statisticsRecorderScheduler;
        /// <summary>
        /// Signals the worker that _keepAwakeAction holds a new request; an AutoResetEvent releases
        /// one wait per signal, and several Set calls before a wait count only once.
        /// </summary>
        private readonly AutoResetEvent _triggerStartStopKeepAwake = new AutoResetEvent(false);
        private readonly object _lock = new object();
        private bool _keepAwakeIsActive;
        private bool _monitorIsOn;
        private bool _sessionIsLocked;
        private GenericPresenceStatus _presence;
        /// <summary>
        /// Runs PerformKeepAwakeAction for the life of the feature; it ends only on an Abort
        /// request.
        /// </summary>
        private Task _startStopStayAwakeThread;
        /// <summary>
        /// Starts as None, the enum default, and afterwards holds the most recent request; earlier
        /// requests that the worker has not picked up are overwritten.
        /// </summary>
        private KeepAwakeAction _keepAwakeAction;

        public StayAwakeFeature(IPresenceAggregator presenceAggregator,
            IMonitorPowerController monitorPowerController,
            IPowerSettingsWatcher powerSettingsWatcher,
            IUserSettings userSettings,
            ISessionWatcher sessionWatcher,
            IStatisticsRecorder statisticsRecorder,
            IStatisticsRecorderScheduler statisticsRecorderScheduler)
        {
            _presenceAggregator = presenceAggregator;
            _monitorPowerController = monitorPowerController;
            _powerSettingsWatcher = powerSettingsWatcher;
            _userSettings = userSettings;
            _sessionWatcher = sessionWatcher;
            _statisticsRecorder = statisticsRecorder;
            _statisticsRecorderScheduler = statisticsRecorderScheduler;
        }

        protected override string FeatureName => "Stay awake";

        /// <summary>
        /// The worker starts before the handlers are subscribed, so the first request from a
        /// handler or from RefreshStayAwakeStatus is waited on rather than left pending.
        /// </summary>
        protected override void OnRun()
        {
            _keepAwakeIsActive = false;
            _startStopStayAwakeThread = new Task(PerformKeepAwakeAction);
            _startStopStayAwakeThread.Start();

            _presenceAggregator.AggregatedPresence += PresenceAggregatorOnAggregatedPresence;
            // A null aggregated presence is treated as Unknown, which RefreshStayAwakeStatus does
            // not treat as Away, so keep awake can start before any presence is known.
            _presence = _presenceAggregator.CurrentAggregatedPresence ?? GenericPresenceStatus.Unknown;
            _sessionWatcher.SessionIsLockedChanged += SessionWatcherOnSessionIsLockedChanged;
            _sessionIsLocked = _sessionWatcher.SessionIsLocked;
            _powerSettingsWatcher.MonitorDisplayStateChanged += OnMonitorDisplayStateStatusChanged;
            // Dimmed and Off both count as not on here, although later Dimmed events are ignored
            // by the handler.
            _monitorIsOn = _powerSettingsWatcher.MonitorDisplayState == MonitorDisplayState.On;
            // Registers the statistics key with an interval in minutes read from user settings;
            // TryRecordToStatistics relies on this before it can report an expired interval.
            _statisticsRecorderScheduler.EnableForKey(
                StayAwakeActivatedStatisticsKey, 
                TimeSpan.FromMinutes(_userSettings.Presence.StayAwake.StayAwakeStatisticsRecordingIntervalMinutes)
            );
            // Applies the initial state, because the handlers only react to later changes.
            RefreshStayAwakeStatus();
        }

        protected override void OnHalt()
        {
            _statisticsRecorderScheduler.DisableForKey(StayAwakeActivatedStatisticsKey);
            _presenceAggregator.AggregatedPresence -= PresenceAggregatorOnAggregatedPresence;
            _powerSettingsWatcher.MonitorDisplayStateChanged -= OnMonitorDisplayStateStatusChanged;
            _sessionWatcher.SessionIsLockedChanged -= SessionWatcherOnSessionIsLockedChanged;

            // Abort makes the worker stop keep awake and return; the wait is capped at 100 ms, so
            // OnHalt can return before the worker has finished.
            lock (_lock)
            {
                TriggerKeepAwakeAction(KeepAwakeAction.Abort);
                _startStopStayAwakeThread.Wait(100);
            }
        }

        /// <summary>
        /// The checks run in a fixed order (monitor off, then session locked, then user Away), and
        /// the first match sends Stop. Any other presence, including Unknown, sends Start. The lock
        /// is re-entrant, so handlers that already hold _lock can call this.
        /// </summary>
        private void RefreshStayAwakeStatus()
        {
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

                if (_presence == GenericPresenceStatus.Away)
                {
                    this.LogDebug("User is not present, stop keep awake if active");
                    TriggerKeepAwakeAction(KeepAwakeAction.Stop);
                    return;
                }

                this.LogDebug($"User presence is {_presence}, start keep awake if not already active");
                TriggerKeepAwakeAction(KeepAwakeAction.Start);
            }
        }

        /// <summary>
        /// Sets the request before signalling so the woken worker reads it; a quick Stop followed
        /// by Start can reach the worker as a single Start.
        /// </summary>
        private void TriggerKeepAwakeAction(KeepAwakeAction action)
        {
            _keepAwakeAction = action;
            _triggerStartStopKeepAwake.Set();
        }

        private void PerformKeepAwakeAction()
        {
            while (true)
            {
                // Blocks until a request is signalled; the switch then reads whatever action is
                // current at that moment.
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
                    case KeepAwakeAction.Abort:
                        StopStayAwake();
                        // Leaves the loop and ends the task; later signals have no listener.
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Idempotent: repeated Start requests do nothing while keep awake is already active, so
        /// the controller and statistics see one start per activation.
        /// </summary>
        private void StartStayAwake()
        {
            if (_keepAwakeIsActive)
            {
                return;
            }

            this.LogInfo("Start keep awake");
            _monitorPowerController.StartKeepAwake();
            // Runs before the flag is set, so if the controller call throws, nothing is recorded
            // and the flag stays false.
            TryRecordToStatistics();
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

        /// <summary>
        /// Records an activation only when the scheduler reports that the interval for the key has
        /// expired, then resets the timestamp; with a 60-minute interval, ten activations in one
        /// hour give one record.
        /// </summary>
        private void TryRecordToStatistics()
        {
            if (!_statisticsRecorderScheduler.HasIntervalExpiredForKey(StayAwakeActivatedStatisticsKey))
            {
                return;
            }

            _statisticsRecorder.Record(StayAwakeActivatedStatisticsKey);
            _statisticsRecorderScheduler.SetLastRecordingTimeForKey(StayAwakeActivatedStatisticsKey);
        }

        private void OnMonitorDisplayStateStatusChanged(MonitorDisplayState monitorDisplayState)
        {
            lock (_lock)
            {
                // Dimmed events are dropped, so _monitorIsOn keeps its last On or Off value and
                // the keep-awake state is unchanged.
                if (monitorDisplayState == MonitorDisplayState.Dimmed)
                {
                    return;
                }

                var status = monitorDisplayState == MonitorDisplayState.On ? "On" : "Off";
                this.LogDebug("DisplayStateSettingsWatcherOnMonitorDisplayStateChanged to " + status);
                _monitorIsOn = monitorDisplayState == MonitorDisplayState.On;
                RefreshStayAwakeStatus();
            }
        }

        private void PresenceAggregatorOnAggregatedPresence(object sender, GenericPresenceStatus aggregatedPresence)
        {
            lock (_lock)
            {
                this.LogDebug($"PresenceAggregatorOnAggregatedPresence to {aggregatedPresence}");
                _presence = aggregatedPresence;
                RefreshStayAwakeStatus();
            }
        }

        private void SessionWatcherOnSessionIsLockedChanged(object sender, bool b)
        {
            lock (_lock)
            {
                this.LogDebug($"SessionWatcherOnSessionIsLockedChanged to {b}");
                _sessionIsLocked = b;
                RefreshStayAwakeStatus();
            }
        }

        /// <summary>
        /// Requests passed from the handler threads to the worker; None makes the worker loop again
        /// without acting.
        /// </summary>
        private enum KeepAwakeAction
        {
            None,
            Start,
            Stop,
            Abort
        }
    }
}
