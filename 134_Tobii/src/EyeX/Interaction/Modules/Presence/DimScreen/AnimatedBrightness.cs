/*
 * Interpolates a brightness value in a straight line from a start level to an end level over a
 * fixed duration, timed from a given start timestamp on an injected clock. Each ComputeValue call
 * reads the clock, stores the clamped progress and returns the interpolated level. Callers loop
 * while ShouldEvaluate holds, which ends once progress reaches 1 or the token is cancelled.
 */
using System;
using System.Threading;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Animate a brightness percent value.
    /// </summary>
    internal sealed class AnimatedBrightness
    {
        private readonly CancellationToken _cancellationToken;
        private readonly MonotonicTimestamp _start;
        private readonly ITimeProvider _timeProvider;
        private readonly TimeSpan _duration;
        private readonly double _from;
        private readonly double _to;
        private float _t;

        public AnimatedBrightness(CancellationToken cancellationToken, MonotonicTimestamp start,
            ITimeProvider timeProvider, TimeSpan duration, double from, double to)
        {
            _cancellationToken = cancellationToken;
            _start = start;
            _timeProvider = timeProvider;
            _duration = duration;
            _from = from;
            _to = to;
            _t = 0.0f;
        }

        public bool IsCancellationRequested => _cancellationToken.IsCancellationRequested;

        /// <summary>
        /// Only ComputeValue updates _t, so this stays false until a value has been computed at
        /// least once.
        /// </summary>
        public bool IsCompleted => _t >= 1.0f;

        public bool ShouldEvaluate => !IsCompleted && !IsCancellationRequested;

        public double ComputeValue()
        {
            var elapsed = _timeProvider.Timestamp - _start;
            // for an instant change (duration ticks == 0), t should be 1, otherwise do the normal computation:
            _t = _duration.Ticks <= 0 ? 1.0f : (float)MathHelper.Clamp01((float)elapsed.Ticks / _duration.Ticks);

            // With a duration of 600 ms and 300 ms elapsed, t is 0.5, so going from 1.0 to 0.4
            // returns 0.7.
            return MathHelper.Lerp(_from, _to, _t);
        }
    }
}
