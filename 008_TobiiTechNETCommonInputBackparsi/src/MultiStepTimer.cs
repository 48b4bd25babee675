/*
 * Calls one callback after each of a set of delays, using a background thread that sleeps until
 * the nearest pending stop. Stops are kept sorted in a linked list and compared against a
 * stopwatch restarted by Reset. Reset clears every stop and flags the sleeping thread to skip the
 * stop it was waiting for, so no callback fires for it. Callbacks run on the timer thread, and
 * shared state is guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    /// <summary>
    /// Orders shorter spans first, as used by AddMoreSteps.
    /// </summary>
    internal class TimeSpanLengthComparison : IComparer<TimeSpan>
    {
        public int Compare(TimeSpan x, TimeSpan y)
        {
            if (x > y)
            {
                return 1;
            }
            if (y > x)
            {
                return -1;
            }

            return 0;
        }
    }

    public class MultiStepTimer : DisposableBase
    {
        private readonly TimeSpanLengthComparison _timeSpanLengthComparison;
        private readonly LinkedList<TimeSpan> _stops;
        private readonly AutoResetEvent _autoResetEvent;
        private readonly System.Action _callback;
        private readonly Thread _timerProcThread;
        /// <summary>
        /// Created stopped; until Reset first runs, its Elapsed stays zero.
        /// </summary>
        private readonly Stopwatch _sinceLastResetStopwatch;

        /// <summary>
        /// Set by Reset and cleared by the thread before each sleep, so only a Reset during that
        /// sleep cancels the pending stop.
        /// </summary>
        private bool _reset;

        private readonly object _threadLock = new object();

        public MultiStepTimer(System.Action callback)
        {
            _stops = new LinkedList<TimeSpan>();
            _timeSpanLengthComparison = new TimeSpanLengthComparison();

            _callback = callback;

            _autoResetEvent = new AutoResetEvent(false);

            _timerProcThread = new Thread(TimerProc)
            {
                IsBackground = true
            };

            _timerProcThread.Start();

            _sinceLastResetStopwatch = new Stopwatch();
        }

        /// <summary>
        /// Sorts the caller's list in place.
        /// </summary>
        public void AddMoreSteps(List<TimeSpan> newSteps)
        {
            // Short stops first
            newSteps.Sort(_timeSpanLengthComparison);
            lock (_threadLock)
            {
                var now = _sinceLastResetStopwatch.Elapsed;
                if (_stops.Count > 0)
                {
                    var current = _stops.First;

                    foreach (var newStep in newSteps)
                    {
                        // A new step within 15 ms of a stop's remaining time or of its stored
                        // value is skipped as a duplicate.
                        if (IsCloseTo(newStep.TotalMilliseconds, (current.Value - now).TotalMilliseconds, 15))
                        {
                            continue;
                        }

                        if (IsCloseTo(newStep.TotalMilliseconds, current.Value.TotalMilliseconds, 15))
                        {
                            continue;
                        }

                        // Example: 100 ms elapsed and one stop of 300 gives a remaining 200; a new
                        // step of 150 is inserted before it, giving stops 150 and 300.
                        if (newStep < current.Value - now)
                        {
                            // Insert before current
                            _stops.AddBefore(current, new LinkedListNode<TimeSpan>(newStep));
                        }
                        else if (current == _stops.Last)
                        {
                            _stops.AddLast(new LinkedListNode<TimeSpan>(newStep));
                        }
                        else
                        {
                            // Since steps are sorted, the scan carries on from where the last step
                            // was placed instead of starting over.
                            while (current != _stops.Last && newStep >= current.Value - now)
                            {
                                current = current.Next;
                            }

                            if (newStep < current.Value - now)
                            {
                                _stops.AddBefore(current, new LinkedListNode<TimeSpan>(newStep));
                            }
                            else
                            {
                                _stops.AddLast(new LinkedListNode<TimeSpan>(newStep));
                            }
                        }
                    }
                }
                else
                {
                    foreach (var newStep in newSteps)
                    {
                        _stops.AddLast(new LinkedListNode<TimeSpan>(newStep));
                    }

                    // Wakes the thread, which waits on the event whenever the list was empty.
                    if (_stops.Count > 0)
                    {
                        _autoResetEvent.Set();
                    }
                }
            }
        }

        public void Reset()
        {
            lock (_threadLock)
            {
                // Tells a thread that is already sleeping to drop the stop it was waiting for.
                _reset = true;
                _sinceLastResetStopwatch.Reset();
                _sinceLastResetStopwatch.Start();
                _stops.Clear();
                // Clears any pending wake-up, since no stops remain.
                _autoResetEvent.Reset();
            }
        }

        /// <summary>
        /// Inclusive, e.g. 100 and 115 with tolerance 15 count as close.
        /// </summary>
        private static bool IsCloseTo(double value, double otherValue, double tolerance)
        {
            return Math.Abs(value - otherValue) <= tolerance;
        }

        private void TimerProc()
        {
            while (!IsDisposed)
            {
                // Count is read without the lock first, then checked again inside it.
                if (_stops.Count > 0)
                {
                    int msToDelay;
                    lock (_threadLock)
                    {
                        if (_stops.Count == 0)
                        {
                            continue;
                        }

                        // Example: first stop 300 ms with 120 ms elapsed gives a 185 ms sleep, the
                        // extra 5 ms keeping the wake-up from coming early; past stops give 0.
                        msToDelay = (int)(_stops.First.Value - _sinceLastResetStopwatch.Elapsed).TotalMilliseconds + 5;
                        if (msToDelay < 0)
                        {
                            msToDelay = 0;
                        }
                        _reset = false;
                    }
                    Thread.Sleep(msToDelay);

                    // check whether reset has been invoked
                    lock (_threadLock)
                    {
                        // No need to clear the autoresetevent because the reset call should have done that
                        if (_reset)
                        {
                            // A Reset during the sleep already cleared the stops, so the loop
                            // starts over without a callback.
                            continue;
                        }

                        _stops.RemoveFirst();
                    }

                    // Called after the lock is released, so Reset and AddMoreSteps from other
                    // threads are not blocked while the callback runs.
                    _callback();

                    // no need to signal the autoreset event, sleep can just directly continue to the next iteration
                }
                else
                {
                    // Blocks until AddMoreSteps adds to an empty list or disposal sets the event.
                    _autoResetEvent.WaitOne();
                }
            }
        }

        protected override void DisposeNativeResources()
        {
            base.DisposeNativeResources();
            // Wakes a waiting thread so it can see IsDisposed and leave its loop; Join then waits
            // for it to finish.
            _autoResetEvent.Set();
            _autoResetEvent.Dispose();

            if (_timerProcThread != null && _timerProcThread.IsAlive)
            {
                _timerProcThread.Join();
            }
        }
    }
}
