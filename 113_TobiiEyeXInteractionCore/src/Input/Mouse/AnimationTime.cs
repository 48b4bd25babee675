using System;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// How long an emulated mouse animation takes.
    /// </summary>
    public struct AnimationTime
    {
        public AnimationTime(TimeSpan duration)
        {
            Duration = duration;
        }

        public TimeSpan Duration { get; }
    }

    /// <summary>
    /// Moves linearly from a start to an end point over an animation time; each Update returns the
    /// part of the way covered since the previous one.
    /// </summary>
    public class Animation
    {
        private readonly Tobii.Tech.NETCommon.Mathematics.Vector2 _start;
        private readonly Tobii.Tech.NETCommon.Mathematics.Vector2 _end;
        private readonly TimeSpan _duration;
        private DateTime _started;
        private double _progress;

        public Animation(Tobii.Tech.NETCommon.Mathematics.Vector2 start, Tobii.Tech.NETCommon.Mathematics.Vector2 end, AnimationTime animationTime)
        {
            _start = start;
            _end = end;
            _duration = animationTime.Duration;
        }

        public bool Ended { get; private set; }

        public void Start()
        {
            _started = DateTime.UtcNow;
            _progress = 0;
            Ended = _duration <= TimeSpan.Zero;
        }

        public Tobii.Tech.NETCommon.Mathematics.Vector2 Update()
        {
            var progress = _duration <= TimeSpan.Zero ? 1 : Math.Min(1, (DateTime.UtcNow - _started).TotalMilliseconds / _duration.TotalMilliseconds);
            var step = (_end - _start) * (progress - _progress);
            _progress = progress;
            Ended = progress >= 1;
            return step;
        }
    }
}
