using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Container class holding vital properties for base-time, duration and actual timing in a key frame animation
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class KeyFrame<T>
    {
        /// <summary>
        ///     Occurs when the key frame finishes and is considerate to be completed
        /// </summary>
        public event EventHandler<EventArgs> Finished;

        /// <summary>
        ///     Finishes when the key frame gets done and triggers notification
        /// </summary>
        internal void FireFinished()
        {
            OnFinished(EventArgs.Empty);
        }

        /// <summary>
        ///     Gets the duration of this key frame
        /// </summary>
        /// <value>
        ///     The duration.
        /// </value>
        public TimeSpan Duration { get; }

        /// <summary>
        ///     Gets the value of the key frame
        /// </summary>
        /// <value>
        ///     The value.
        /// </value>
        public T EndValue { get; }

        /// <summary>
        ///     Gets the curve to use for interpolation
        /// </summary>
        public ICurve Interpolator { get; }

        /// <summary>
        ///     Invokes the <see cref="Finished"/> event.
        /// </summary>
        /// <param name="args">The event argument (normally <see cref="EventArgs.Empty"/>)</param>
        private void OnFinished(EventArgs args)
        {
            Finished?.Invoke(this, args);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="KeyFrame{T}"/> class.
        /// </summary>
        /// <param name="time">The duration of this keyframe</param>
        /// <param name="endValue">The value to interpolate to</param>
        public KeyFrame(TimeSpan time, T endValue) : this(time, endValue, InterpolationCurves.Linear)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="KeyFrame{T}"/> class.
        /// </summary>
        /// <param name="time">The duration (must be &gt;= 0)</param>
        /// <param name="endValue">The value to interpolate to</param>
        /// <param name="interpolator">The interpolation curve to use</param>
        public KeyFrame(TimeSpan time, T endValue, ICurve interpolator)
        {
            // A zero time is allowed and is required for the first frame of a KeyFrameAnimation.
            if (time.Ticks < 0)
            {
                throw new ArgumentException("time must be greater or equal to zero");
            }

            Duration = time;
            EndValue = endValue;
            // A null curve throws at construction rather than at playback.
            Interpolator = interpolator ?? throw new ArgumentNullException("interpolator");
        }
    }
}
