/*
 * Tracks screen sessions and the time a user is present, from presence updates, within a rolling
 * 24-hour period. A session starts when presence becomes Present, and it ends once the user has
 * been away for at least the minimum break duration. The end is back-dated to the moment the user
 * was last present. No timer drives this: every public member first calls UpdateSession, which
 * closes expired sessions and, when the period rolls over, clears the per-period totals. Sessions
 * are timed with monotonic timestamps, while the period boundary is measured in calendar UTC time.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime
{
    using Core.Presence;
    using System;
    using Aggregation;
    using Tobii.Tech.NETCommon.Timing;

    public class ScreenBreakModel
    {
        private GenericPresenceInfo.PresenceStatus _presence;
        private readonly Periodic _periodic;
        private readonly TimeSpan _minimumBreakDuration;
        private TimeSpan _accumulatedSessionTime;
        private TimeSpan _accumulatedTimeBeingPresent;
        /// <summary>
        /// Time the user was last seen present; breaks are measured from it, and expired sessions
        /// are ended at it.
        /// </summary>
        private MonotonicTimestamp _lastPresentTime;
        /// <summary>
        /// Anchor from which present time is next added to _accumulatedTimeBeingPresent. When the
        /// period rolls over, it is moved forward so that time before the new reference is not
        /// counted.
        /// </summary>
        private MonotonicTimestamp _lastPresentTimeSincePeriodicReset;
        private MonotonicTimestamp _activeSessionStartTime;
        /// <summary>
        /// Sessions started in the current period; an active session carried across a rollover
        /// counts as 1.
        /// </summary>
        private long _sessionCount;
        private bool _hasActiveSession;

        public ScreenBreakModel(ITimeProvider timeProvider, TimeSpan minimumBreakDuration)
        {
            _periodic = new Periodic(timeProvider, TimeSpan.FromHours(24.0));
            _minimumBreakDuration = minimumBreakDuration;
            _sessionCount = 0L;

            _accumulatedSessionTime = TimeSpan.Zero;
            _accumulatedTimeBeingPresent = TimeSpan.Zero;

            // Also sets presence to Unknown and folds any present time into the totals.
            Reset();
        }

        public void Reset()
        {
            // An active session is stopped at the current time rather than back-dated, because
            // Reset forces a break instead of detecting one.
            var now = UpdateSession();
            if (_hasActiveSession)
            {
                StopSession(now);
            }
            if (_presence == GenericPresenceInfo.PresenceStatus.Present)
            {
                _accumulatedTimeBeingPresent += now - _lastPresentTimeSincePeriodicReset;
                _lastPresentTime = now;
                _lastPresentTimeSincePeriodicReset = now;
            }
            _presence = GenericPresenceInfo.PresenceStatus.Unknown;
        }

        public GenericPresenceInfo.PresenceStatus Presence
        {
            get { return _presence; }

            set
            {
                var now = UpdateSession();

                // Becoming Present starts a session if none is open. If presence was already
                // Present, the interval since the last anchor is banked before both markers move
                // to now.
                if (value == GenericPresenceInfo.PresenceStatus.Present)
                {
                    if (!_hasActiveSession)
                    {
                        StartSession(now);
                    }
                    if (_presence == GenericPresenceInfo.PresenceStatus.Present)
                    {
                        _accumulatedTimeBeingPresent += now - _lastPresentTimeSincePeriodicReset;
                    }

                    _lastPresentTime = now;
                    _lastPresentTimeSincePeriodicReset = now;
                }
                else if (_presence == GenericPresenceInfo.PresenceStatus.Present)
                {
                    _accumulatedTimeBeingPresent += now - _lastPresentTimeSincePeriodicReset;
                    _lastPresentTime = now;
                    _lastPresentTimeSincePeriodicReset = now;
                }

                _presence = value;
            }
        }
        public TimeSpan CurrentSessionTime
        {
            get
            {
                // UpdateSession runs first, so a session that expired during an absence reads as
                // zero here.
                var now = UpdateSession();
                if (!_hasActiveSession)
                {
                    return TimeSpan.Zero;
                }
                return now - _activeSessionStartTime;
            }
        }

        public TimeSpan AverageSessionTimeDuringPeriod
        {
            get
            {
                var now = UpdateSession();
                if (_sessionCount == 0L)
                {
                    return TimeSpan.Zero;
                }
                // Only the part of the active session inside the current period is counted.
                // Example: finished sessions of 30 and 50 minutes plus an active 20 minutes give a
                // count of 3 and an average of (20 + 80) / 3 = 33 minutes 20 seconds.
                return TimeSpan.FromTicks((CurrentSessionTimeInPeriod(now) + _accumulatedSessionTime).Ticks / _sessionCount);
            }
        }

        public TimeSpan AccumulatedTimeBeingPresentDuringPeriod
        {
            get
            {
                var now = UpdateSession();
                var accumulatedTimeBeingPresent = _accumulatedTimeBeingPresent;
                if (_presence == GenericPresenceInfo.PresenceStatus.Present)
                {
                    // Adds the present time still running, without banking it, so reading this
                    // property does not change the totals.
                    accumulatedTimeBeingPresent += now - _lastPresentTimeSincePeriodicReset;
                }
                return accumulatedTimeBeingPresent;
            }
        }

        private TimeSpan CurrentSessionTimeInPeriod(MonotonicTimestamp now)
        {
            if (!_hasActiveSession)
            {
                return TimeSpan.Zero;
            }
            var fullSessionTime = now - _activeSessionStartTime;
            var timeSinceReference = ElapsedCalendarTimeSinceReference();
            // Clips a session that began before the period reference to the time since that
            // reference.
            if (fullSessionTime <= timeSinceReference)
            {
                return fullSessionTime;
            }
            return timeSinceReference;
        }

        private void StartSession(MonotonicTimestamp startTime)
        {
            if (_hasActiveSession)
            {
                return;
            }
            _activeSessionStartTime = startTime;
            _sessionCount += 1L;
            _hasActiveSession = true;
        }

        private void StopSession(MonotonicTimestamp endTime)
        {
            if (!_hasActiveSession)
            {
                return;
            }
            var sessionTime = endTime - _activeSessionStartTime;
            // Non-positive lengths are not added, so a session stopped at or before its start adds
            // no time.
            if (sessionTime > TimeSpan.Zero)
            {
                _accumulatedSessionTime += sessionTime;
            }
            _hasActiveSession = false;
        }

        private bool HasSessionExpired(MonotonicTimestamp now)
        {
            // Only an open session can expire, and only while the user is not Present for at least
            // the minimum break. Example: with a 5 minute minimum, leaving at 10:00 and reading at
            // 10:06 ends the session at 10:00.
            return _hasActiveSession
                && _presence != GenericPresenceInfo.PresenceStatus.Present
                && ((now - _lastPresentTime) >= _minimumBreakDuration);
        }

        private TimeSpan ElapsedCalendarTimeSinceReference()
        {
            return _periodic.TimeProvider.UtcNow - _periodic.UtcReferenceTime;
        }

        private MonotonicTimestamp UpdateSession()
        {
            //stop session if the break has lasted at least the minimum break duration.
            MonotonicTimestamp now = _periodic.TimeProvider.Timestamp;
            if (HasSessionExpired(now))
            {
                StopSession(_lastPresentTime);
            }

            //reset session if new day.
            if(!_periodic.Check())
            {
                return now;
            }

            // On rollover, the present anchor moves forward to whichever is later: the period
            // reference or the anchor itself. Example: an anchor 3 hours ago with a reference 1
            // hour ago becomes 1 hour ago, so only that last hour counts in the new period.
            if (_presence == GenericPresenceInfo.PresenceStatus.Present)
            {
                var elapsedCalendarTimeSinceReference = ElapsedCalendarTimeSinceReference();
                var elapsedTimeSincePresentReset = now - _lastPresentTimeSincePeriodicReset;
                if (elapsedCalendarTimeSinceReference < elapsedTimeSincePresentReset)
                {
                    _lastPresentTimeSincePeriodicReset = now - elapsedCalendarTimeSinceReference;
                }
                else
                {
                    _lastPresentTimeSincePeriodicReset = now - elapsedTimeSincePresentReset;
                }
            }
            // The period totals restart. An open session continues and is counted as the first
            // session of the new period.
            _sessionCount = _hasActiveSession ? 1 : 0;
            _accumulatedSessionTime = TimeSpan.Zero;
            _accumulatedTimeBeingPresent = TimeSpan.Zero;
            return now;
        }
    }
}
