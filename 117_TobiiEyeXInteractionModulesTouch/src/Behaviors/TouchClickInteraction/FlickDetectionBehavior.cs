/*
 * Keeps a rolling history of timestamped values and turns each new sample into a one-call flick
 * event. AddAndEvaluateTouchpadState runs under a lock. It trims samples older than a second, caps
 * the queue, appends the sample, then runs DetermineFlickState. That method moves a two-state
 * machine between Still and Flicking and sets CurrentState to StartedFlick or StoppedFlick only on
 * the call where the state changes. StartFlickDetection must run first to put the machine in
 * Still. EndFlickDetection empties the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchClickInteraction
{
    public class FlickDetectionBehavior
    {
        private const int QueueCapacity = 1000;
        /// <summary>
        /// Age limit, compared with the difference between the newest sample's timestamp and the
        /// oldest queued one.
        /// </summary>
        private const int QueueTimeThresholdMs = 1000;

        private readonly object _historyLock = new object();
        private readonly Queue<TimestampedData<double>> _history = new Queue<TimestampedData<double>>();

        public enum FlickDetectionStates
        {
            Unchanged,
            StartedFlick,
            StoppedFlick
        }

        private enum InternalState
        {
            Flicking,
            Still
        }

        /// <summary>
        /// Starts as Flicking, the enum's zero value, until StartFlickDetection sets Still.
        /// </summary>
        private InternalState _internalState;

        /// <summary>
        /// Works as an edge trigger: every evaluation that does not change state sets it back to
        /// Unchanged, so a caller must read it after each added sample.
        /// </summary>
        public FlickDetectionStates CurrentState { get; set; } = FlickDetectionStates.Unchanged;

        public void AddAndEvaluateTouchpadState(TimestampedData<double> e)
        {
            lock (_historyLock)
            {
                // Remove old entries
                if (_history.Count > 1)
                {
                    // Pruning runs only when two or more entries are queued, so a single stale
                    // entry stays until the next sample arrives.
                    var oldestTimestamp = _history.Peek();
                    while (e.Timestamp - oldestTimestamp.Timestamp > QueueTimeThresholdMs)
                    {
                        _history.Dequeue();
                        if (_history.Count == 0)
                        {
                            break;
                        }
                        oldestTimestamp = _history.Peek();
                    }

                    // Limit queuesize
                    if (_history.Count > QueueCapacity - 1)
                    {
                        // With 999 or more entries left, one is dropped before the enqueue, so the
                        // queue never exceeds 1000.
                        _history.Dequeue();
                    }
                }

                // Add new entry
                _history.Enqueue(e);

                // Determine flickstate
                DetermineFlickState();
            }
        }

        private void DetermineFlickState()
        {
            // Called only after an enqueue under the lock, so the history is never empty here.
            var latestSample = _history.Last();
            switch (_internalState)
            {
                case InternalState.Flicking:
                    const double speedThresholdStop = 0.01;
                    // Walks from the newest sample backwards while samples are within 100 ms of
                    // it, the newest included. The flick stops only if every one of them is below
                    // 0.01. Because TakeWhile stops at the first older sample, timestamps are
                    // assumed to arrive in order.
                    if (_history.Reverse().TakeWhile((x) => latestSample.Timestamp - x.Timestamp < 100).All(x => x.Data < speedThresholdStop))
                    {
                        _internalState = InternalState.Still;
                        CurrentState = FlickDetectionStates.StoppedFlick;
                    }
                    else
                    {
                        CurrentState = FlickDetectionStates.Unchanged;
                    }
                    break;
                case InternalState.Still:
                    const double speedThresholdStart = 0.015;
                    const double timeDeltaInMs = 50.0;

                    // For example, samples at 0, 30 and 60 ms all at 0.02 start a flick. The
                    // window from the 60 ms sample keeps 60 and 30 and stops at 0, since 60 - 0 is
                    // not under 50.
                    var allHasHightSpeed = _history.Reverse().TakeWhile((x) => latestSample.Timestamp - x.Timestamp < timeDeltaInMs)
                        .All(x => x.Data > speedThresholdStart);

                    if (latestSample.Data > speedThresholdStart && allHasHightSpeed)
                    {
                        _internalState = InternalState.Flicking;
                        CurrentState = FlickDetectionStates.StartedFlick;
                    }
                    else
                    {
                        CurrentState = FlickDetectionStates.Unchanged;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void StartFlickDetection()
        {
            this.LogInfo("Starting flick detection");
            _internalState = InternalState.Still;
            CurrentState = FlickDetectionStates.Unchanged;
        }

        public void EndFlickDetection()
        {
            this.LogInfo("End flick detection");
            lock (_historyLock)
            {
                // Only the history is cleared; the internal state and CurrentState keep their last
                // values.
                _history.Clear();
            }
        }

        public bool IsStill()
        {
            return _internalState == InternalState.Still;
        }
    }
}
