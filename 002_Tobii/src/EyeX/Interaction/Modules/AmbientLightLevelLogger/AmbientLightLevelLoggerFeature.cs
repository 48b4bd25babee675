/*
 * Measures how long ambient light stays at Good before it drops to TooLow, and reports those spans
 * as statistics. Readings from the attached stream drive a small state machine. A Good reading
 * with no open session opens one. A TooLow reading closes the open session and stores its length.
 * A one-shot timer periodically averages the stored spans, records them with their count and
 * clears the list. Halting closes any open session first and reports one last time. One lock
 * guards the session flag and list, which both the stream handler and the timer callback touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.AmbientLightLevelLogger
{
    public sealed class AmbientLightLevelLoggerFeature : RunnableBase
    {
        private readonly IAvailabilityStream<AmbientLightLevelData> _ambientLightLevelStream;
        private readonly InboundEndpoint<AmbientLightLevelData> _ambientLightLevelDataEndpoint;
        private readonly IUserSettings _userSettings;
        private readonly ITimerFactory _timerFactory;
        private ITimer _timer;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly SessionDuration _sessionDuration;
        private readonly List<TimeSpan> _sessionDurations;
        private volatile bool _sessionRunning;
        private readonly object _lock;

        public AmbientLightLevelLoggerFeature(IUserSettings userSettings, ITimeProvider timeProvider, ITimerFactory timerFactory, IAvailabilityStream<AmbientLightLevelData> ambientLightLevelStream, IStatisticsRecorder statisticsRecorder)
        {
            _userSettings = userSettings;
            _timerFactory = timerFactory;
            _statisticsRecorder = statisticsRecorder;

            _sessionDuration = new SessionDuration(timeProvider);
            _sessionDurations = new List<TimeSpan>();
            _sessionRunning = false;
            _lock = new object();

            _ambientLightLevelStream = ambientLightLevelStream;
            _ambientLightLevelDataEndpoint = new InboundEndpoint<AmbientLightLevelData>(new DirectInvocationExecutor(), Handle);
        }

        protected override string FeatureName => nameof(AmbientLightLevelLogger);

        protected override async Task OnRun()
        {
            await _ambientLightLevelStream.Publisher.Attach(_ambientLightLevelDataEndpoint);
            // The due time is the report interval and the period is infinite, so the timer fires
            // once. OnTimer re-arms it, which lets a changed interval take effect on the next
            // cycle.
            _timer = _timerFactory.Create(OnTimer, null, _userSettings.PersistentSettings.AmbientLightLevelStatisticsReportInterval, Timeout.InfiniteTimeSpan);
        }

        protected override async Task OnHalt()
        {
            _timer?.Dispose();
            _ambientLightLevelStream.Publisher.Detach(_ambientLightLevelDataEndpoint);
            RecordSessions(true);

            await Task.CompletedTask;
        }

        private async Task Handle(AmbientLightLevelData ambientLightLevelData)
        {
            lock (_lock)
            {
                // Statuses other than Good and TooLow leave the session state unchanged. Repeated
                // Good or TooLow readings also change nothing.
                if (!_sessionRunning && ambientLightLevelData.Status == AmbientLightLevelStatus.Good)
                {
                    StartSession();
                }
                else if (_sessionRunning && ambientLightLevelData.Status == AmbientLightLevelStatus.TooLow)
                {
                    StopSession();
                }
            }

            await Task.CompletedTask;
        }

        private void StartSession()
        {
            _sessionRunning = true;
            _sessionDuration.StartNewSession();
        }

        private void StopSession()
        {
            _sessionRunning = false;
            // The TimeSpan returned here is stored as the length of the session being closed.
            _sessionDurations.Add(_sessionDuration.StartNewSession());
        }

        private void OnTimer(object state)
        {
            RecordSessions(false);
            _timer.Change(_userSettings.PersistentSettings.AmbientLightLevelStatisticsReportInterval, Timeout.InfiniteTimeSpan);
        }

        private void RecordSessions(bool force)
        {
            lock (_lock)
            {
                // Only the halt path forces this, so an open session's time is not lost when the
                // feature stops. Timer ticks leave the session open so it carries into the next
                // interval.
                if (force && _sessionRunning)
                {
                    StopSession();
                }

                var numberOfSessions = _sessionDurations.Count;
                if (numberOfSessions == 0)
                {
                    return;
                }

                // Averages in ticks. For example, spans of 2 s and 4 s average to 30,000,000
                // ticks, which is recorded as 3000 ms together with a count of 2.
                var averageDuration = TimeSpan.FromTicks((long)_sessionDurations.Average(timeSpan => timeSpan.Ticks));
                _statisticsRecorder.Record(
                    "ambientlightlevel.toolow.detected",
                    _userSettings.PersistentSettings.AmbientLightLevelStatisticsReportInterval.TotalMilliseconds,
                    numberOfSessions,
                    averageDuration.TotalMilliseconds);

                // Clearing makes each report cover only the sessions closed since the previous
                // report.
                _sessionDurations.Clear();
            }
        }
    }
}
