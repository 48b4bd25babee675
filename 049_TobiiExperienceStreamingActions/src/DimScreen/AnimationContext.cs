using System.Threading;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    /// <summary>
    /// What every screen's part of one dim or undim animation shares: its cancellation, clock,
    /// start time and the state it moves to.
    /// </summary>
    internal sealed class AnimationContext
    {
        public AnimationContext(CancellationToken cancellationToken, ITimeProvider timeProvider,
            MonotonicTimestamp animationStart, BrightnessChangeDimState dimState)
        {
            CancellationToken = cancellationToken;
            TimeProvider = timeProvider;
            AnimationStart = animationStart;
            DimState = dimState;
        }

        public CancellationToken CancellationToken { get; }
        public ITimeProvider TimeProvider { get; }
        public MonotonicTimestamp AnimationStart { get; }
        public BrightnessChangeDimState DimState { get; }

        /// <summary>
        /// The brightness the screens move to, relative to their restore points: 0 when dimming,
        /// 1 when undimming.
        /// </summary>
        public double NormalizedTargetBrightness => DimState == BrightnessChangeDimState.Dimmed ? 0.0 : 1.0;
    }

    /// <summary>
    /// Brightness moving linearly from one value to another over a duration, by the clock from a
    /// start time; evaluated until complete or cancelled.
    /// </summary>
    internal sealed class AnimatedBrightness : IAnimatedBrightness
    {
        private readonly CancellationToken _cancellationToken;
        private readonly MonotonicTimestamp _start;
        private readonly ITimeProvider _timeProvider;
        private readonly System.TimeSpan _duration;
        private readonly double _from;
        private readonly double _to;
        private double _t;

        public AnimatedBrightness(CancellationToken cancellationToken, MonotonicTimestamp start, ITimeProvider timeProvider,
            System.TimeSpan duration, double from, double to)
        {
            _cancellationToken = cancellationToken;
            _start = start;
            _timeProvider = timeProvider;
            _duration = duration;
            _from = from;
            _to = to;
        }

        public bool ShouldEvaluate => _t < 1.0 && !_cancellationToken.IsCancellationRequested;

        public double ComputeValue()
        {
            var elapsed = _timeProvider.Timestamp - _start;
            _t = _duration.Ticks <= 0 ? 1.0 : System.Math.Min(1.0, System.Math.Max(0.0, (double)elapsed.Ticks / _duration.Ticks));
            return _from + (_to - _from) * _t;
        }
    }
}
