/*
 * Tracks whether gaze is on a target and runs a dwell callback once gaze has stayed long enough,
 * plus an optional undwell callback once it has been away long enough. Each gaze change is
 * reported through Trigger. Trigger records the entering and leaving timestamps and re-arms one
 * disarmed one-shot Timer for the time still needed. GetDwelledTime and GetUndwelledTime derive
 * progress from those timestamps, so leaving does not simply reset it. The timer callback picks
 * the callback from the latest gaze state and sets the _dwelled flag that GetUndwelledTime reads.
 */
using System;
using System.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class DwellInvoker : DisposableBase
    {
        private readonly Action _undwellActionCallback;
        private readonly TimeSpan _undwellTime;

        private readonly Action _dwellActionCallback;
        private readonly Timer _timer;

        private TimeSpan _dwellTime;
        /// <summary>
        /// Null until the first Trigger call, then the last reported gaze state.
        /// </summary>
        private bool? _gazedState = null;

        private DateTime _timeStampEntering = DateTime.MinValue;
        private DateTime _timeStampLeaving = DateTime.MinValue;

        /// <summary>
        /// Set when the dwell callback runs and cleared when the undwell callback runs; while set,
        /// GetUndwelledTime reports the full undwell time.
        /// </summary>
        private bool _dwelled = false;

        public DwellInvoker(Action dwellActionCallback, TimeSpan dwellTime)
        {
            _dwellActionCallback = dwellActionCallback;
            _dwellTime = dwellTime;
            _timer = new Timer(OnTimerCallback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public DwellInvoker(Action dwellActionCallback, Action undwellActionCallback, TimeSpan dwellTime, TimeSpan undwellTime) : this(dwellActionCallback, dwellTime)
        {
            _undwellActionCallback = undwellActionCallback;
            _undwellTime = undwellTime;
        }

        public bool IsExpired
        {
            get
            {
                // Only a target whose gaze has left can expire; with the single-callback
                // constructor _undwellTime is zero, so it expires as soon as the countdown reaches
                // zero.
                if (_gazedState != false)
                {
                    return false;
                }

                return GetUndwelledTime() == TimeSpan.Zero;
            }
        }

        public TimeSpan GetDwelledTime()
        {
            if (_gazedState == null)
            {
                return TimeSpan.Zero;
            }

            var dwelledTime = DateTime.Now - _timeStampEntering;

            if (dwelledTime > _dwellTime)
            {
                dwelledTime = _dwellTime;
            }

            if (_gazedState.Value)
            {
                return dwelledTime;
            }

            // While away, progress is (now - entering) capped at the dwell time, minus the time
            // away. Example: dwell 1s, entered at 0s, left at 0.6s: at 0.9s it is 0.6s, at 1.2s it
            // is 0.4s, and at 1.6s it is 0.
            var undwelledTime = DateTime.Now - _timeStampLeaving;

            if (dwelledTime > undwelledTime)
            {
                return dwelledTime - undwelledTime;
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        public TimeSpan GetUndwelledTime()
        {
            if (_gazedState == null)
            {
                return TimeSpan.Zero;
            }

            if (_dwelled)
            {
                return _undwellTime;
            }

            var dwelledTime = GetDwelledTime();

            if (dwelledTime == TimeSpan.Zero)
            {
                var undwelledTime = _undwellTime - (DateTime.Now - _timeStampLeaving);

                if (undwelledTime.TotalSeconds < 0)
                {
                   return TimeSpan.Zero;
                }

                return undwelledTime;
            }

            // Example: undwell 1s, dwell 2s, progress 1.5s gives 1s - 0.5s = 0.5s.
            var remaining = _undwellTime - (_dwellTime - dwelledTime);
            return remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining;
        }

        /// <summary>
        /// Only later calculations and timer arming use the new value; an already armed timer keeps
        /// its due time.
        /// </summary>
        public void ChangeDwellTime(TimeSpan dwellTime)
        {
            _dwellTime = dwellTime;
        }

        public void Trigger(bool hasGaze)
        {
            var hasGazeTrue = true;
            var keptTime = TimeSpan.Zero;
            if (hasGaze == hasGazeTrue)
            {
                if (_gazedState == null)
                {
                    _timer.Change(_dwellTime, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    if (_gazedState.Value == false)
                    {
                        // _gazedState is still false here, so this reads the decayed progress and
                        // the timer is armed only for the rest. Example: dwell 1s and kept 0.4s
                        // arm 0.6s.
                        keptTime = GetDwelledTime();
                        var timeLeft = _dwellTime - keptTime;
                        _timer.Change(timeLeft, Timeout.InfiniteTimeSpan);
                    }
                }

                // Backdating by the kept progress lets GetDwelledTime continue from it. A repeated
                // true call leaves the timer unchanged but restarts this timestamp.
                _timeStampEntering = DateTime.Now - keptTime;
            }
            else
            {
                if (_gazedState.HasValue && _gazedState.Value)
                {
                    // This runs before _gazedState flips, so GetUndwelledTime still sees gaze as
                    // present.
                    _timer.Change(GetUndwelledTime(), Timeout.InfiniteTimeSpan);
                }

                _timeStampLeaving = DateTime.Now;
            }

            // The state is updated last because the helpers above depend on the previous state.
            _gazedState = hasGaze;
        }

        private void OnTimerCallback(object state)
        {
            // This runs on a timer thread and picks the callback from the state at the moment it
            // fires.
            if (_gazedState.Value == true)
            {
                if (_dwellActionCallback != null)
                {
                    _dwelled = true;
                    _dwellActionCallback.Invoke();
                }
            }
            else
            {
                if (_undwellActionCallback != null)
                {
                    _dwelled = false;
                    _undwellActionCallback.Invoke();
                }
            }
        }

        protected override void DisposeManagedResources()
        {
            _timer.Dispose();
        }
    }
}
