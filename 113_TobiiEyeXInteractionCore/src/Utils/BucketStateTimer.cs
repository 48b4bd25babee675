/*
 * Tracks a bucket that fills over a fixed number of milliseconds and leaks back at the same rate,
 * and raises BucketStateChanged when it reaches a new state. StartFill and StartLeak go through
 * UpdateState and SetState into HandleFillingState or HandleLeakingState. Those methods turn the
 * current fill level into the time left before the next limit and arm a one-shot Timer for it.
 * When the timer fires, OnTimerComplete moves the bucket to Full or Empty. Every state change runs
 * under _lock, and Percent works out the live level from _percent and the phase start time.
 */
using System;
using System.Threading;

using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public sealed class BucketStateTimer : IDisposable
    {
        private readonly State _initialState;
        private readonly int _sizeInMillisconds;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        /// <summary>
        /// Start times of the current fill or leak phase, read by Percent and by the opposite
        /// Handle method when the direction reverses.
        /// </summary>
        private DateTime _startFill;
        private DateTime _startLeak;
        /// <summary>
        /// Holds the current state despite its name; Percent, SetState and OnTimerComplete all read
        /// it.
        /// </summary>
        private State _previousState = State.Leaking;
        /// <summary>
        /// Fill fraction at the moment the current phase began: 0 when Empty and 1 when Full.
        /// </summary>
        private double _percent;

        public BucketStateTimer(int sizeInMillisconds, State initialState = State.Empty)
        {
            _sizeInMillisconds = sizeInMillisconds;
            _timer = new Timer(OnTimerComplete, null, Timeout.Infinite, Timeout.Infinite);

            // Any starting state other than Full is treated as Empty, and Reset does the same.
            if (initialState != State.Full)
            {
                initialState = State.Empty;
            }
            _initialState = initialState;

            SetState(initialState);
            _previousState = initialState;
        }

        public double Percent
        {
            get
            {
                // total is the level in milliseconds at the phase start, and elapsed time is added
                // or subtracted from it; with size 1000, _percent 0.3 and 200 ms of filling, this
                // gives 0.5.
                var total = _percent * _sizeInMillisconds;

                switch (_previousState)
                {
                    case State.Filling:
                        return (total + (DateTime.Now - _startFill).TotalMilliseconds) / _sizeInMillisconds;
                    case State.Full:
                        return 1.0;
                    case State.Leaking:
                        return (total - (DateTime.Now - _startLeak).TotalMilliseconds) / _sizeInMillisconds;
                    default:
                        return 0.0;
                }
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        public void Reset()
        {
            lock (_lock)
            {
                StopTimer();
                // Reset moves straight to the initial state without raising BucketStateChanged.
                SetState(_initialState);
                _previousState = _initialState;
            }
        }

        public void StartFill()
        {
            UpdateState(State.Filling);
        }

        public void StartLeak()
        {
            UpdateState(State.Leaking);
        }

        private void UpdateState(State state)
        {
            lock (_lock)
            {
                if (state == _previousState)
                {
                    return;
                }

                if (!SetState(state))
                {
                    return;
                }

                // _previousState is updated before the event is raised, so handlers see the
                // new state through Percent.
                _previousState = state;
                BucketStateChanged.Raise(this, state);
            }
        }

        private bool SetState(State state)
        {
            switch (state)
            {
                case State.Filling:
                    // A full bucket ignores requests to fill and an empty one ignores requests to
                    // leak; false tells UpdateState to raise nothing for them.
                    if (_previousState == State.Full)
                    {
                        return false;
                    }
                    HandleFillingState();
                    break;
                case State.Leaking:
                    if (_previousState == State.Empty)
                    {
                        return false;
                    }
                    HandleLeakingState();
                    break;
                case State.Empty:
                    StopTimer();
                    _percent = 0.0;
                    break;
                case State.Full:
                    StopTimer();
                    _percent = 1.0;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Fill time is the part of the bucket left empty; with size 1000, leaking from 300 ms of
        /// content for 100 ms leaves 200, so target is 800, _percent is 0.2, and the timer fires in
        /// 800 ms.
        /// </summary>
        private void HandleFillingState()
        {
            var target = _sizeInMillisconds;
            if (_previousState == State.Leaking)
            {
                var remaining = (int)Math.Max(0.0, _percent * target);
                var elapsed = (int)(DateTime.Now - _startLeak).TotalMilliseconds;

                remaining -= elapsed;

                if (remaining > 0)
                {
                    target = _sizeInMillisconds - remaining;
                }

                _percent = 1.0 - (double)target / _sizeInMillisconds;
            }

            _startFill = DateTime.Now;

            UpdateTimer(target);
        }

        /// <summary>
        /// Leak time is the content built up so far; with size 1000, filling from empty for 300 ms
        /// leaves 700 to go, so target is 300 and _percent is 0.3.
        /// </summary>
        private void HandleLeakingState()
        {
            var target = _sizeInMillisconds;
            if (_previousState == State.Filling)
            {
                var remaining = (int)Math.Max(0.0, (1.0 - _percent) * target);
                var elapsed = (int)(DateTime.Now - _startFill).TotalMilliseconds;

                remaining -= elapsed;

                if (remaining > 0)
                {
                    target = Math.Min(target, _sizeInMillisconds - remaining);
                }

                _percent = (double)target / _sizeInMillisconds;
            }

            _startLeak = DateTime.Now;

            UpdateTimer(target);
        }

        public enum State
        {
            Empty,
            Filling,
            Full,
            Leaking
        }

        /// <summary>
        /// Raised while _lock is held, on the caller's thread or on the timer's thread-pool thread.
        /// </summary>
        public event EventHandler<State> BucketStateChanged;

        private void UpdateTimer(int millisconds)
        {
            _timer.Change(millisconds, Timeout.Infinite);
        }

        private void StopTimer()
        {
            UpdateTimer(Timeout.Infinite);
        }

        private void OnTimerComplete(object obj)
        {
            lock (_lock)
            {
                // A finished fill ends Full and any other expiry ends Empty; UpdateState re-enters
                // the lock already held, which Monitor allows.
                var state = _previousState == State.Filling ? State.Full : State.Empty;
                UpdateState(state);
            }
        }
    }
}
