using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation;
using PresenceStatus = Tobii.EyeX.Interaction.Core.Presence.GenericPresenceInfo.PresenceStatus;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime
{
    /// <summary>
    /// A data model class which encapsulates the logic of keeping track of:
    /// - For how long the use has been at the computer (total screen time)
    /// - For how long the user has been at a particular position since last break
    ///   (screen time session)
    /// - Whether the user has had a sufficient break (the device not detecting
    ///   the user present for at least the minimum break duration)
    /// Implemented in a timestamp-agnostic manner so it can easily be used in
    /// tests.
    /// </summary>
    public class ScreenBreakModel
    {
        PresenceStatus _presence;
        readonly Periodic _periodic;
        readonly System.TimeSpan _minimumBreakDuration;
        System.TimeSpan _accumulatedSessionTime;
        System.TimeSpan _accumulatedTimeBeingPresent;
        MonotonicTimestamp _lastPresentTime;
        MonotonicTimestamp _lastPresentTimeSincePeriodicReset;
        MonotonicTimestamp _activeSessionStartTime;
        long _sessionCount;
        bool _hasActiveSession;

        /// <summary>
        /// Constructs a ScreenBreakModel with the provided time provider and
        /// session characteristics.
        /// </summary>
        /// <param name="timeProvider">A time provider to use to keep track of time</param>
        /// <param name="minimumBreakDuration">The minimum amount of time which needs to elapse
        /// with the user not being present to signify a screen break</param>
        public ScreenBreakModel(ITimeProvider timeProvider, System.TimeSpan minimumBreakDuration)
        {
            // Period of 24 hours. Counters are cleared when it rolls over.
            _periodic = new Periodic(timeProvider, System.TimeSpan.FromHours(24));
            _minimumBreakDuration = minimumBreakDuration;
            _sessionCount = 0;
            _accumulatedSessionTime = System.TimeSpan.Zero;
            _accumulatedTimeBeingPresent = System.TimeSpan.Zero;
            Reset();
        }

        /// <summary>
        /// Resets the model, making the currently ended sessions count towards
        /// screen time.
        /// </summary>
        public void Reset()
        {
            MonotonicTimestamp now = UpdateSession();
            if (_hasActiveSession)
            {
                // A running session is closed at the current time so its duration is counted in
                // the accumulated session time.
                StopSession(now);
            }
            if (_presence == PresenceStatus.Present)
            {
                _accumulatedTimeBeingPresent += now - _lastPresentTimeSincePeriodicReset;
                _lastPresentTime = now;
                _lastPresentTimeSincePeriodicReset = now;
            }
            _presence = PresenceStatus.Unknown;
        }

        /// <summary>
        /// Gets or sets the user's presence.
        /// Setting the user's presence to Present indicates that the user is
        /// at their desk. This causes a screen time session to start if
        /// one hasn't already started. Setting it to Absent indicates that
        /// the user is no longer there, causing any started session to end.
        /// </summary>
        public PresenceStatus Presence
        {
            get { return _presence; }
            set
            {
                // Must run first so expiry and period rollover are applied before the new presence
                // is recorded.
                MonotonicTimestamp now = UpdateSession();
                if (value == PresenceStatus.Present)
                {
                    if (!_hasActiveSession)
                    {
                        StartSession(now);
                    }
                    if (_presence == PresenceStatus.Present)
                    {
                        // Present to Present: the time since the last mark is added, and the mark
                        // moves to now so it is not counted twice.
                        _accumulatedTimeBeingPresent += now - _lastPresentTimeSincePeriodicReset;
                    }
                    _lastPresentTime = now;
                    _lastPresentTimeSincePeriodicReset = now;
                }
                else
                {
                    if (_presence == PresenceStatus.Present)
                    {
                        _accumulatedTimeBeingPresent += now - _lastPresentTimeSincePeriodicReset;
                        _lastPresentTime = now;
                        _lastPresentTimeSincePeriodicReset = now;
                    }
                }
                _presence = value;
            }
        }

        /// <summary>
        /// Get the current screen time session's duration
        /// (or zero if no session has been started)
        /// </summary>
        public System.TimeSpan CurrentSessionTime
        {
            get
            {
                var now = UpdateSession();
                if (!_hasActiveSession)
                {
                    return System.TimeSpan.Zero;
                }
                return now - _activeSessionStartTime;
            }
        }

        /// <summary>
        /// Gets the presently elapsed period of the current day.
        /// </summary>
        System.TimeSpan CurrentSessionTimeInPeriod(MonotonicTimestamp now)
        {
            if (!_hasActiveSession)
            {
                return System.TimeSpan.Zero;
            }

            System.TimeSpan sinceSessionStart = now - _activeSessionStartTime;
            System.TimeSpan calendarTime = ElapsedCalendarTimeSinceReference();
            // Caps a session that began in the previous period to the part inside the current one.
            // For example, 3h since start with 1h into the period gives 1h.
            if (sinceSessionStart <= calendarTime)
            {
                return sinceSessionStart;
            }
            else
            {
                return calendarTime;
            }
        }

        /// <summary>
        /// Get the average time this day spent in screen time sessions.
        /// </summary>
        public System.TimeSpan AverageSessionTimeDuringPeriod
        {
            get {
                MonotonicTimestamp now = UpdateSession();
                if (_sessionCount == 0)
                {
                    return System.TimeSpan.Zero;
                }
                return System.TimeSpan.FromTicks(
                    (CurrentSessionTimeInPeriod(now) + _accumulatedSessionTime).Ticks / _sessionCount);
            }
        }

        public System.TimeSpan AccumulatedTimeBeingPresentDuringPeriod
        {
            get
            {
                MonotonicTimestamp now = UpdateSession();
                System.TimeSpan accumulated = _accumulatedTimeBeingPresent;
                if (_presence == PresenceStatus.Present)
                {
                    accumulated += now - _lastPresentTimeSincePeriodicReset;
                }
                return accumulated;
            }
        }

        /// <summary>
        /// Starts counting the current session's time if none was ongoing.
        /// The startTime is used to reset the session time starting point.
        /// </summary>
        /// <param name="startTime">The new reference time for the screen time session
        /// counter</param>
        void StartSession(MonotonicTimestamp startTime)
        {
            if (_hasActiveSession)
            {
                return;
            }
            _activeSessionStartTime = startTime;
            _sessionCount++;
            _hasActiveSession = true;
        }

        /// <summary>
        /// Ends the ongoing screen time session and commits the current session's
        /// duration onto the overall screen time counter.
        /// </summary>
        void StopSession(MonotonicTimestamp endTime)
        {
            if (!_hasActiveSession)
            {
                return;
            }
            System.TimeSpan sessionTime = endTime - _activeSessionStartTime;
            if (sessionTime > System.TimeSpan.Zero)
            {
                _accumulatedSessionTime += sessionTime;
            }
            _hasActiveSession = false;
        }

        /// <summary>
        /// Checks whether the device has been presence-agnostic for
        /// a time which is considered a screen break, in which case
        /// the ongoing session is automatically ended.
        /// </summary>
        bool HasSessionExpired(MonotonicTimestamp now)
        {
            if (!_hasActiveSession)
            {
                return false;
            }
            if (_presence == PresenceStatus.Present)
            {
                return false;
            }
            // A break is only counted after being non-present continuously for at least the
            // minimum duration, measured from the last present time.
            return now - _lastPresentTime >= _minimumBreakDuration;
        }

        /// <summary>
        /// Returns the calendar time elapsed since the beginning of the current period.
        ///
        /// Used to cap the currently elapsed presence time, e.g. if a session
        /// started in the previous period and lasted until current time. This will cap the elapsed
        /// time to the amount of time having elapsed since the period's reference time.
        /// </summary>
        System.TimeSpan ElapsedCalendarTimeSinceReference()
        {
            return _periodic.TimeProvider.UtcNow - _periodic.UtcReferenceTime;
        }

        /// <summary>
        /// Update the time counters. Should be called in every public-facing method
        /// of this class.
        /// </summary>
        MonotonicTimestamp UpdateSession()
        {
            MonotonicTimestamp now = _periodic.TimeProvider.Timestamp;
            if (HasSessionExpired(now))
            {
                // Ends the session at the last present time, not now, so the break itself is not
                // counted as session time.
                StopSession(_lastPresentTime);
            }

            if (!_periodic.Check())
            {
                return now;
            }

            if (_presence == PresenceStatus.Present)
            {
                System.TimeSpan elapsedTimeSinceReference = ElapsedCalendarTimeSinceReference();
                System.TimeSpan sincePresent = now - _lastPresentTimeSincePeriodicReset;
                // Moves the present mark to no earlier than the period start, so presence carried
                // over a rollover counts only the new period's part.
                if (elapsedTimeSinceReference < sincePresent)
                {
                    _lastPresentTimeSincePeriodicReset = now - elapsedTimeSinceReference;
                }
                else
                {
                    _lastPresentTimeSincePeriodicReset = now - sincePresent;
                }
            }
            // An ongoing session counts as the first of the new period. Finished time is
            // discarded.
            _sessionCount = _hasActiveSession ? 1 : 0;
            _accumulatedSessionTime = System.TimeSpan.Zero;
            _accumulatedTimeBeingPresent = System.TimeSpan.Zero;
            return now;
        }
    }
}
