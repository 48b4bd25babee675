/*
 * OnDataReceived records each forwarded point's position and timestamp before signalling
 * _outputUpdated and posting the point. ReturnCurrentGazePosition reads those same fields, so a
 * waiting request sees the new values. While any request waits, a counter guarded by
 * _wantsDataLock keeps AlwaysProcessData raised. When record and replay is enabled, replay start,
 * stop and rewind clear the last timestamp.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Core.Nodes.Diagnostics;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Forwards gaze data, dropping data that arrives sooner than the minimum interval after the last forwarded data.
    /// The interval is derived from the configured maximum frequency and maximum introduced latency.
    ///
    /// It also provides the "status.user.currentGazePosition" state. If the last forwarded position is not fresh,
    /// the request waits for the next forwarded data or until a timeout elapses.
    /// </summary>
    internal class InternalGazeDataNode : PropagatorNode<TimestampedVector2Package, TimestampedVector2Package>
    {
        private readonly ITimestamper _timestamper;
        private readonly Subject<Unit> _outputUpdated = new Subject<Unit>();
        /// <summary>
        /// Starts at zero, so the first item passes only if its timestamp is at least the minimum
        /// interval.
        /// </summary>
        private double _timestampOfLastOutputedData;
        private Vector2 _lastOutputPosition;
        private readonly double _minimumIntervalTime;
        /// <summary>
        /// Number of state requests currently blocked waiting for fresh data; AlwaysProcessData
        /// follows whether it is above zero.
        /// </summary>
        private int _wantsDataCount;
        private readonly object _wantsDataLock = new object();

        private const double CurrentGazePositionMaximumFreshTime = 50; // 50 ms
        private const double CurrentGazePositionMaximumWaitTime = 95; // 95 ms

        public InternalGazeDataNode(IStateManager stateManager, ITimestamper timestamper, bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            _timestamper = timestamper;

            var simpleStateProvider = new SimpleStateProvider(stateManager);
            simpleStateProvider.ProvideForState("status.user.currentGazePosition", ReturnCurrentGazePosition);

            if (stateManager.GetStateValueOrFallback("debug.recordAndReplay", false))
            {
                var signaller = Composition.ResolveInstance<IRecordAndReplaySignaller>();
                // Replay can move timestamps backwards. Resetting to negative infinity lets the
                // next item pass, instead of every item falling below the interval.
                signaller.StartReplay += ResetLastOutputedTimestamp;
                signaller.StopReplay += ResetLastOutputedTimestamp;
                signaller.RewindReplayMs += time => ResetLastOutputedTimestamp();
            }

            var maximumFrequency = stateManager.GetStateValueOrFallback("global.internalGazeDataPropagation.constants.maximumFrequency", 65.0);
            var maximumIntroducedLatency = stateManager.GetStateValueOrFallback("global.internalGazeDataPropagation.constants.maximumIntroducedLatency", 10.0);

            // With the fallbacks, 1000 / 65 is about 15.4 and the latency cap is 10, so the
            // interval is 10; a frequency of 200 would give 5.
            _minimumIntervalTime = Math.Min(1000 / maximumFrequency, maximumIntroducedLatency);
        }

        private object ReturnCurrentGazePosition()
        {
            // Fresh means less than 50 since the last forwarded item, measured against the
            // timestamper's current time.
            if (_timestamper.GetTimestampMs() - _timestampOfLastOutputedData < CurrentGazePositionMaximumFreshTime)
            {
                return CreateCurrentGazePositionBag(_lastOutputPosition, _timestampOfLastOutputedData);
            }

            lock (_wantsDataLock)
            {
                Interlocked.Increment(ref _wantsDataCount);
                AlwaysProcessData = true;
            }
            // Whichever fires first wins: either the recorded values of the next forwarded item,
            // or, after 95, a zero position with a negative infinity timestamp. Wait blocks the
            // calling thread meanwhile.
            var newPosition = _outputUpdated
                .Select(unit => CreateCurrentGazePositionBag(_lastOutputPosition, _timestampOfLastOutputedData))
                .Take(1)
                .Amb(Observable.Timer(TimeSpan.FromMilliseconds(CurrentGazePositionMaximumWaitTime))
                    .Select(unit => CreateCurrentGazePositionBag(Vector2.Zero, double.NegativeInfinity)))
                .FirstAsync()
                .Wait();

            lock (_wantsDataLock)
            {
                Interlocked.Decrement(ref _wantsDataCount);
                // Counter and flag change together under the lock, so a concurrent increment
                // cannot be overwritten.
                AlwaysProcessData = _wantsDataCount > 0;
            }

            return newPosition;
        }

        private static IPropertyBag CreateCurrentGazePositionBag(Vector2 position, double timestamp)
        {
            // The convert sub-bag names the Position field and a Vector2ToPixelSpace conversion
            // for it.
            return new PropertyBagBuilder()
                   .Add("Position", position)
                   .Add("Timestamp", timestamp)
                   .Add("convert", new PropertyBagBuilder()
                       .Add("fieldNames", new[] { "Position" })
                       .Add("conversionTypes", new[] { "Vector2ToPixelSpace" })
                       .Build())
                   .Build();
        }

        public override void OnDataReceived(TimestampedVector2Package inputData)
        {
            Instrumentation.Increment(CounterEnum.NodeWantsDataProcessed);

            // For example, with an interval of 10 and the last output at 1000, an item at 1008 is
            // dropped and one at 1010 is forwarded. Dropped items do not move the reference
            // timestamp.
            if (inputData.Timestamp - _timestampOfLastOutputedData < _minimumIntervalTime)
            {
                return;
            }

            _timestampOfLastOutputedData = inputData.Timestamp;
            _lastOutputPosition = inputData.Data.Data;

            // Fields are updated before the signal so a waiting request builds its bag from this
            // item.
            _outputUpdated.OnNext(Unit.Default);
            Post(inputData);
        }

        private void ResetLastOutputedTimestamp()
        {
            _timestampOfLastOutputedData = double.NegativeInfinity;
        }
    }
}
