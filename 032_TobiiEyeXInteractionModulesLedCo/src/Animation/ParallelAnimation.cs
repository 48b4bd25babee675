/*
 * Runs several child animations against one clock: the constructor makes itself each child's
 * parent, so each child takes its tick provider, and sets its duration to the longest child's.
 * Jumps and play steps go to every child through the base helpers, which clamp the time to that
 * child's duration.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    public class ParallelAnimation : Animation
    {
        public ParallelAnimation(params Animation[] animations)
            : this(DefaultTargetFrameRate, new AnimationTimer(), animations)
        {
        }

        public ParallelAnimation(double targetFrameRate, params Animation[] animations)
            : this(targetFrameRate, new AnimationTimer(), animations)
        {
        }

        internal ParallelAnimation(double targetFrameRate, ITickProvider tickProvider, params Animation[] animations) :
            base(targetFrameRate, tickProvider)
        {
            _animations = new Animation[animations.Length];
            Array.Copy(animations, _animations, animations.Length);

            TimeSpan maxDuration = TimeSpan.Zero;
            foreach (var animation in _animations)
            {
                if (animation.Duration > maxDuration)
                {
                    maxDuration = animation.Duration;
                }

                animation.Parent = this;
            }

            // With no children the maximum stays zero, which the Duration setter rejects with
            // ArgumentOutOfRangeException.
            Duration = maxDuration;
        }

        public override void Dispose()
        {
            foreach (var animation in _animations)
            {
                // Clearing the parent first lets the child's Dispose pass its embedded check and
                // drops the shared tick provider without disposing it, leaving base.Dispose to
                // dispose it once.
                animation.Parent = null;
                animation.Dispose();
            }

            base.Dispose();
        }

        protected override void JumpToTime(TimeSpan time, bool syncTarget)
        {
            foreach (var animation in _animations)
            {
                JumpToTime(animation, time, syncTarget);
            }
        }

        protected override void PlayToTime(TimeSpan time)
        {
            foreach (var animation in _animations)
            {
                PlayToTime(animation, time);
            }
        }

        private Animation[] _animations;
    }
}
