/*
 * Records eye-tracking statistics, one eye sample per logging pulse, on a limited number of
 * distinct calendar days, gated by a user setting and persisted state values. The constructor
 * first clears the logged-day counter when a reset is requested for the running engine version. It
 * then builds Rx pipelines: the counter and the setting combine into an on/off signal, and while
 * it is on a timer emits a timestamped true each interval, followed 100 ms later by a timestamped
 * false. Each true waits for user presence and then for a newer eye sample, which UpdateLogDays
 * may allow to be recorded. All subscriptions live in one CompositeDisposable released on dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Common.Statistics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Leaf node whose first input is eye info data and whose second is presence data, fed into
    /// rawData and userPresent at the end of the constructor.
    /// </summary>
    class StatisticsNode : RxLeafNode<TimestampedEyeInfoData, TimestampedPresenceData>
    {
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Limit read once from global state, default 10; logging is wanted while the stored day
        /// count is at most this value.
        /// </summary>
        private readonly int _numberOfDaysToLog;
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public StatisticsNode(IStateManager stateManager, ITimestamper timestamper)
        {
            _stateManager = stateManager;

            // Engine version for which a statistics reset was requested; "0.0" when no request is
            // stored.
            var loggerResetVersion = new Version(_stateManager.GetStateValueOrFallback("global.statistics.eyedata.resetRequestedForVersion", "0.0"));

            bool resetDone = _stateManager.GetStateValueOrFallback("user.statistics.resetDoneForVersion", false);
            var currentEngineVersion = new Version(_stateManager.GetStateValueOrFallback("engine.info.version", "1.0"));
            // Only major and minor are compared, so a request for 2.3 matches engine 2.3.7 but not
            // 2.4.0.
            bool resetVersionMatches = loggerResetVersion.Major == currentEngineVersion.Major && loggerResetVersion.Minor == currentEngineVersion.Minor;
            // The user flag makes the reset happen once per matching version, so restarts do not
            // zero the counter again; clearing it on a mismatch lets a request for a later version
            // reset again.
            if (!resetDone && resetVersionMatches)
            {
                _stateManager.SetStateValue("user.statistics.resetDoneForVersion", true);
                _stateManager.SetStateValue("user.statistics.eyedata.loggedDays", 0);
            }
            else if (resetDone && !resetVersionMatches)
            {
                _stateManager.SetStateValue("user.statistics.resetDoneForVersion", false);
            }

            // BehaviorSubjects keep their latest value, so CombineLatest and later subscribers get
            // the current state at once instead of waiting for a change.
            var loggerWantsData = new BehaviorSubject<bool>(false);
            var statisticsEnabledByUser = new BehaviorSubject<bool>(false);
            var loggerStateTimestamped = new BehaviorSubject<ITimestampedData<bool>>(TimestampedData<bool>.Default);
            var numberOfDaysToLogAsSubject = new BehaviorSubject<int>(0);

            _numberOfDaysToLog = _stateManager.GetStateValueOrFallback("global.statistics.eyedata.daysToLog", 10);
            // Interval in milliseconds; the default of 300 seconds gives 300000.
            var interval = _stateManager.GetStateValueOrFallback("global.statistics.eyedata.intervalSeconds", 300) * 1000.0;

            // StartWith injects the stored count so the pipeline has a value before any state
            // change is raised.
            var daysSoFar = _stateManager.CreateSimpleStateChangedObservable<int>("user.statistics.eyedata.loggedDays").StartWith(
                _stateManager.GetStateValueOrFallback("user.statistics.eyedata.loggedDays", 0));
            daysSoFar.Do(days =>
            {
                // days < limit + 1 means days <= limit; with limit 10, counts 0 through 10 switch
                // the node's WantsData on.
                if (days < _numberOfDaysToLog + 1)
                {
                    WantsData = true;
                }
            }).Subscribe(numberOfDaysToLogAsSubject).AddToDisposable(_disposableResources);

            numberOfDaysToLogAsSubject.Select(days => days < _numberOfDaysToLog + 1).Subscribe(loggerWantsData)
                .AddToDisposable(_disposableResources);

            _stateManager.CreateSimpleStateChangedObservable<bool>("user.statistics.enabled")
                .StartWith(_stateManager.GetStateValueOrFallback("user.statistics.enabled", true)).Subscribe(statisticsEnabledByUser).AddToDisposable(_disposableResources);

            // Logging runs only when the user setting and the day limit both allow it;
            // DistinctUntilChanged stops repeated equal values from starting a second timer.
            var loggerEnabled = statisticsEnabledByUser.CombineLatest(loggerWantsData, (enabledInSettings, enabledToday) => enabledInSettings && enabledToday).DistinctUntilChanged();

            var loggerEnabledTimestamped = new Subject<ITimestampedData<bool>>();

            // Every timestamped true is echoed as a timestamped false 100 ms later, so each
            // interval produces a short on-then-off pulse in loggerStateTimestamped.
            _disposableResources.Add(
                Observable.Merge(loggerEnabledTimestamped,
                    loggerEnabledTimestamped.SelectMany(_ => Observable.Timer(TimeSpan.FromMilliseconds(100)).Select(__ => timestamper.Timestamp(false)))
                ).Subscribe(loggerStateTimestamped));

            // Each switch to enabled starts a timer that fires immediately and then every
            // interval, stopping at the next disabled value; each tick becomes a timestamped true.
            var loggerEnabledSubscription =
                loggerEnabled.WhereTrue().SelectMany(
                    Observable.Timer(TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(interval)).TakeUntil(loggerEnabled.WhereFalse())
                        .Select(_ => timestamper.Timestamp(true)))
                    .Subscribe(loggerEnabledTimestamped);

            _disposableResources.Add(loggerEnabledSubscription);

            // The pulse directly sets whether the upstream target wants data, so data is requested
            // only during the 100 ms windows.
            _disposableResources.Add(loggerStateTimestamped.Do(isEnabled => Target1.WantsData = isEnabled.Data).Subscribe() );

            // Counterpart of the check at the daysSoFar subscription: once the count passes the
            // limit the node stops wanting data.
            _disposableResources.Add(
                numberOfDaysToLogAsSubject.Where(days => days > _numberOfDaysToLog).Do(_ => WantsData = false).Subscribe());

            // Seeded as not present at negative infinity so nothing counts as presence before real
            // data arrives.
            var initialPresenceData = new TimestampedPresenceData();
            initialPresenceData.Timestamp = double.NegativeInfinity;
            initialPresenceData.Data = UserPresence.NotPresent;
            var userPresent = new BehaviorSubject<TimestampedPresenceData>(initialPresenceData);
            // The negative-infinity seed can never be newer than a pulse, so it is never logged.
            var rawData = new BehaviorSubject<TimestampedEyeInfoData>(TimestampedEyeInfoData.EmptyWithNegativeInfinityTimestamp);
            var statisticsDisabled = loggerStateTimestamped.WhereFalse(data => data.Data);
            // For each true pulse, wait for the first Present value (an already-present user
            // passes at once, since the BehaviorSubject replays it), then for the first eye sample
            // after the pulse. A false timestamped after the pulse cancels either wait, and
            // UpdateLogDays decides whether the sample passes.
            var resetAndLogData =
                loggerStateTimestamped.WhereTrue(data => data.Data).SelectMany<ITimestampedData<bool>, TimestampedPresenceData, ITimestampedData<bool>>(
                        enabled =>
                            userPresent.Where(data => data.Data == UserPresence.Present).Take(1)
                                .TakeUntil(statisticsDisabled.Where(disabled => disabled.Timestamp > enabled.Timestamp)),
                            (enabled, present) => enabled)
                .SelectMany<ITimestampedData<bool>, TimestampedEyeInfoData, TimestampedEyeInfoData>(
                        enabled =>
                        {
                            // Requiring a timestamp later than the pulse skips the stale sample
                            // that the BehaviorSubject replays on subscription.
                            return rawData.Where(data =>data.Timestamp > enabled.Timestamp ).Take(1).
                            TakeUntil(statisticsDisabled.Where(disabled => disabled.Timestamp > enabled.Timestamp));
                        },(enabled, raw) => raw).Where(_ => UpdateLogDays());

            _disposableResources.Add(resetAndLogData.Do(LogStatistics).Subscribe());

            // Input 1 feeds eye samples and input 2 feeds presence into the subjects used above.
            _disposableResources.Add(DataReceivedObservable1.Subscribe(rawData));
            _disposableResources.Add(DataReceivedObservable2.Subscribe(userPresent));
        }

        /// <summary>
        /// Counts distinct days with a logged sample, persisting the last date and the count, and
        /// returns whether the current sample may be recorded.
        /// </summary>
        private bool UpdateLogDays()
        {
            // Encodes a date as day of year plus 400 per year after 2000; since 400 exceeds the
            // 366 days of the longest year, distinct days give distinct numbers and later days
            // give larger ones.
            Func<DateTime, int> convertDateToInt = date => date.DayOfYear + (date.Year - 2000) * 400;


            int dateLoggedLast = _stateManager.GetStateValueOrFallback("user.statistics.eyedata.lastLoggedDate", 0);
            int dateNow = convertDateToInt(DateTime.Now);

            // A further sample on an already counted day is allowed without touching the counter.
            if (dateNow == dateLoggedLast)
            {
                return true;
            }

            int daysLogged = _stateManager.GetStateValueOrFallback("user.statistics.eyedata.loggedDays", 0);
            daysLogged++;

            _stateManager.SetStateValue("user.statistics.eyedata.loggedDays", daysLogged);

            // With limit 10, the 11th new day stores 11 and returns false without saving the date.
            // The changed count also reaches the daysSoFar subscription, which turns WantsData
            // off.
            if (daysLogged > _numberOfDaysToLog)
            {
                return false;
            }
            _stateManager.SetStateValue("user.statistics.eyedata.lastLoggedDate", dateNow);
            return true;
        }

        /// <summary>
        /// Writes two records per sample: normalized on-display gaze points for left and right
        /// eyes, then normalized track-box eye positions for both eyes.
        /// </summary>
        private static void LogStatistics(TimestampedEyeInfoData raw)
        {
            StatisticRecorderWrapper.Record("eyedata.gazepoints",
                raw.Data.Left.GazePointOnDisplayNormalized.X, raw.Data.Left.GazePointOnDisplayNormalized.Y,
                raw.Data.Right.GazePointOnDisplayNormalized.X, raw.Data.Right.GazePointOnDisplayNormalized.Y);
            StatisticRecorderWrapper.Record("eyedata.eyepositions",
                raw.Data.Left.EyePositionInTrackBoxNormalized.X, raw.Data.Left.EyePositionInTrackBoxNormalized.Y, raw.Data.Left.EyePositionInTrackBoxNormalized.Z,
                raw.Data.Right.EyePositionInTrackBoxNormalized.X, raw.Data.Right.EyePositionInTrackBoxNormalized.Y, raw.Data.Right.EyePositionInTrackBoxNormalized.Z);
        }

        /// <summary>
        /// Subscriptions are disposed before the base node releases its own resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}
