using System;
using System.Linq;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Represents an animation that interpolates between key frames
    /// </summary>
    /// <typeparam name="T">The type of the animated property</typeparam>
    /// <remarks>
    ///     <para>
    ///         Each key frame animation must specify both lerp and ease delegates. Use the static ones in <see cref="Interpolation"/> for ease of use.
    ///         The lerp function performs linear interpolation between <see cref="KeyFrame{T}.EndValue"/> of two key-frames.
    ///         The ease function applies any easing to the lerp function, that is, skews the lerp progress function to speed up or slow down the progress.
    ///     </para>
    /// </remarks>
    public sealed class KeyFrameAnimation<T> : Animation
    {
        private readonly ReadableValue<T> _readValue;
        private readonly WritableValue<T> _writeValue;
        private readonly Lerp<T> _lerpFunction;
        private readonly KeyFrame<T>[] _keyFrames;
        private readonly long[] _ticks;

        /// <summary>
        ///     Initializes a new instance of the <see cref="KeyFrameAnimation{T}"/> class.
        /// </summary>
        /// <param name="readableValue">Method for retrieving value used for dirty check (must be readable)</param>
        /// <param name="writableValue">Method for writing values back to where ever they may belong</param>
        /// <param name="lerpFunction">The linear interpolation function to use.</param>
        /// <param name="keyFrames">The key frame values.</param>
        public KeyFrameAnimation(ReadableValue<T> readableValue, WritableValue<T> writableValue,
            Lerp<T> lerpFunction, params KeyFrame<T>[] keyFrames) :
            this(DefaultTargetFrameRate, readableValue, writableValue, lerpFunction, new AnimationTimer(), keyFrames)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="KeyFrameAnimation{T}"/> class.
        /// </summary>
        /// <param name="targetFrameRate">Update-rate for interpolation animation</param>
        /// <param name="readableValue">Method for retrieving value used for dirty check</param>
        /// <param name="writableValue">Method for writing values back to where ever they may belong</param>
        /// <param name="lerpFunction">The linear interpolation function to use</param>
        /// <param name="tickProvider">The timing mechanism to update animation with</param>
        /// <param name="frameValues">The key frame values.</param>
        internal KeyFrameAnimation(double targetFrameRate, ReadableValue<T> readableValue,
            WritableValue<T> writableValue, Lerp<T> lerpFunction, ITickProvider tickProvider,
            params KeyFrame<T>[] frameValues) : base(targetFrameRate, tickProvider)
        {

            // The earliest frame, wherever it is placed in the arguments, must be at time zero,
            // since it becomes the first frame after sorting.
            if (frameValues.Length > 0 && frameValues.Min(f => f.Duration.Ticks) > 0)
            {
                throw new ArgumentException("First key value must be at time zero (could be improved with synthesized initial value in the future)");
            }

            _readValue = readableValue;
            _writeValue = writableValue;
            _lerpFunction = lerpFunction;

            int size = frameValues.Length;
            _keyFrames = new KeyFrame<T>[size];
            Array.Copy(frameValues, _keyFrames, size);
            // The frames are ordered by time so _ticks can be binary-searched; the caller's array
            // is left unsorted.
            Array.Sort(_keyFrames, (a, b) => a.Duration.CompareTo(b.Duration));

            _ticks = _keyFrames.Select(f => f.Duration.Ticks).ToArray();
            // An empty key-frame list throws here, and a last frame at time 0 fails the
            // positive-duration check.
            Duration = _keyFrames[_keyFrames.Length - 1].Duration;
        }

        private int _lastVisitedKeyFrameIndex = -1;

        protected override void JumpToTime(TimeSpan time, bool syncTarget)
        {
            // After a jump, the next PlayToTime scans from the first frame, so frames at or after
            // the new position fire again.
            _lastVisitedKeyFrameIndex = -1; // Order no longer matters, and key frames may be triggered multiple times

            if (!syncTarget)
            {
                return; // Don't set any values, just let them stay where they are.
            }

            // An exact hit on a frame time writes that frame's value; otherwise the complement
            // gives the insertion point.
            int i = Array.BinarySearch(_ticks, time.Ticks);
            if (i >= 0)
            {
                UpdateValue(_keyFrames[i].EndValue);
                return;
            }

            // Time is clamped to [0, last frame], and frame 0 is at tick 0, so prev and next
            // always fall inside the array here.
            int next = ~i;
            int prev = next - 1;

            UpdateValue(InterpolatedValue(prev, next, time.Ticks));
        }

        /// <summary>
        /// Finished events fire for every frame whose time lies in [begin, end], so a large tick
        /// never skips a frame.
        /// </summary>
        protected override void PlayToTime(TimeSpan time)
        {
            long begin = CurrentTime.Ticks;
            long end = time.Ticks;

            // Find suitable start frame index the to make sure we don't miss any keyframes
            int start = _lastVisitedKeyFrameIndex < 0
                            ? 0
                            : (_ticks[_lastVisitedKeyFrameIndex] <= begin
                                   ? _lastVisitedKeyFrameIndex + 1
                                   : _lastVisitedKeyFrameIndex);

            for (int i = start; i < _keyFrames.Length; ++i)
            {
                long ticks = _ticks[i];
                if (ticks > end)
                {
                    // Frames past end remain pending. If the loop runs to the end, the index stays
                    // at the last frame visited.
                    _lastVisitedKeyFrameIndex = i - 1;
                    break;
                }

                // The boundary is inclusive so a frame exactly at the start of the first interval
                // (tick 0) still fires.
                if (ticks >= begin) // greater or equal to!
                {
                    VisitKeyFrame(i);
                }
            }

            int fromIndex = _lastVisitedKeyFrameIndex;
            // At or past the last frame, both indices refer to it and the fraction is 0, which
            // yields its end value.
            int toIndex = Math.Min(_lastVisitedKeyFrameIndex + 1, _keyFrames.Length - 1);

            UpdateValue(InterpolatedValue(fromIndex, toIndex, end));
        }

        private T InterpolatedValue(int fromIndex, int toIndex, long ticks)
        {
            var from = _keyFrames[fromIndex];
            var to = _keyFrames[toIndex];

            // The linear fraction inside the segment is eased by the curve of the frame it runs
            // to.
            var delta = (to.Duration - from.Duration).Ticks;
            var value = ticks - from.Duration.Ticks;

            var fraction = to.Interpolator.Curve(CalculateFraction(value, delta));
            return _lerpFunction(from.EndValue, to.EndValue, fraction);
        }

        private void VisitKeyFrame(int index)
        {
            _lastVisitedKeyFrameIndex = index;

            // Do not fire last key frame's event, that should have been found on animation finished. Kinda hackish, but ok.
            if (index >= 0 && index < _keyFrames.Length - 1)
            {
                _keyFrames[index].FireFinished();
            }
        }

        private void UpdateValue(T value)
        {
            // The write is skipped when the target already holds the value, which avoids redundant
            // device updates. With no reader, every value is written.
            if (_readValue != null && Equals(value, _readValue()))
            {
                return;
            }

            _writeValue(value);
        }
    }
}
