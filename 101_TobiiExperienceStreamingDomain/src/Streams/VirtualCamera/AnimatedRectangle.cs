/*
 * Interpolates a rectangle from one value to another over a fixed duration, measured against a
 * shared time provider. AnimatedImageProcessing linearly interpolates a single double.
 * AnimatedRectangle holds four of them, one per coordinate, all built with the same start, clock
 * and duration. Each ComputeValue call reads the clock afresh, so callers poll it every frame
 * until IsCompleted turns true.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    internal sealed class AnimatedImageProcessing
    {
        private readonly MonotonicTimestamp _start;
        private readonly ITimeProvider _timeProvider;
        private readonly TimeSpan _duration;
        private readonly double _from;
        private readonly double _to;
        /// <summary>
        /// Last interpolation fraction in [0, 1], kept from the previous ComputeValue call.
        /// </summary>
        private float _t;

        public AnimatedImageProcessing(MonotonicTimestamp start, ITimeProvider timeProvider,
                                       TimeSpan duration,
                                       double from, double to)
        {
            _start = start;
            _timeProvider = timeProvider;
            _duration = duration;
            _from = from;
            _to = to;
            _t = 0.0f;
            IsCompleted = false;
        }

        public bool IsCompleted { get; private set; }

        public double ComputeValue()
        {
            var timeSinceStart = _timeProvider.Timestamp - _start;

            // Once elapsed time reaches the duration, or the duration is zero or negative, the
            // animation latches completed. Nothing in this class resets it, so later calls keep
            // returning the target.
            if (_duration.Ticks <= 0 || timeSinceStart >= _duration)
                IsCompleted = true;

            // The fraction is elapsed ticks over total ticks, clamped. Example: from 10 to 20 over
            // 200 ms with 50 ms elapsed gives t = 0.25 and a value of 12.5.
            _t = IsCompleted ? 1.0f : (float)MathHelper.Clamp01((float)timeSinceStart.Ticks / (float)_duration.Ticks);

            return MathHelper.Lerp(_from, _to, _t);
        }

        public bool TargetIs(double value)
        {
            // Compares against the target with a 0.001 tolerance, so 5.0005 matches a target of 5.
            return Math.Abs(_to - value) < 0.001;
        }
    }

    internal sealed class AnimatedRectangle
    {
        private (AnimatedImageProcessing animX,
                AnimatedImageProcessing animY,
                AnimatedImageProcessing animW,
                AnimatedImageProcessing animH) _animations;

        /// <summary>
        /// All four parts share start and duration, so the X part stands for the whole rectangle.
        /// </summary>
        public bool IsCompleted => _animations.animX.IsCompleted;

        public AnimatedRectangle(MonotonicTimestamp start, ITimeProvider timeProvider,
                                 TimeSpan duration,
                                 Rectangle from, Rectangle to)
        {
            _animations = (new AnimatedImageProcessing(start, timeProvider, duration, from.X, to.X),
                           new AnimatedImageProcessing(start, timeProvider, duration, from.Y, to.Y),
                           new AnimatedImageProcessing(start, timeProvider, duration, from.Width, to.Width),
                           new AnimatedImageProcessing(start, timeProvider, duration, from.Height, to.Height));
        }

        public Rectangle ComputeValue()
        {
            return new Rectangle(_animations.animX.ComputeValue(),
                                 _animations.animY.ComputeValue(),
                                 _animations.animW.ComputeValue(),
                                 _animations.animH.ComputeValue());
        }

        public bool TargetIs(Rectangle value)
        {
            return _animations.animX.TargetIs(value.X) &&
                   _animations.animY.TargetIs(value.Y) &&
                   _animations.animW.TargetIs(value.Width) &&
                   _animations.animH.TargetIs(value.Height);
        }
    }
}
