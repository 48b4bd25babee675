using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// An exponential filter based on a timestamp and value. 
    /// The resulting value is the exponentially smoothed filter value. 
    /// </summary>
    /// <typeparam name="T">Type of value to filter, usually double or vector2.</typeparam>
    public abstract class ExponentialFilterBase<T> where T : struct
    {
        /// <summary>
        /// With 0.5 the time window is 1 / (30 * 0.5), about 0.067 s.
        /// </summary>
        public const double DefaultAlpha = 0.5;

        private double _alpha;
        private double MaxTimeWindowSeconds { get; set; }
        
        private T _previousValue;
        private bool _initialized;
        private MonotonicTimestamp _previousTime;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="timeProvider">A timeprovider to keep track of time.</param>
        protected ExponentialFilterBase(ITimeProvider timeProvider)
        {
            Alpha = DefaultAlpha;
            _initialized = false;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Smoothing constant used for filtering.
        /// </summary>
        public double Alpha
        {
            get => this._alpha;
            set
            {
                // Zero or negative values are rejected, because the window calculation divides by
                // alpha.
                if (value <= 0) throw new ArgumentOutOfRangeException("Alpha must be greater than zero");

                // The window shrinks as alpha grows, e.g. alpha 1 gives 1/30 s, which is one frame
                // at 30 Hz.
                this.MaxTimeWindowSeconds = 1.0 / (30.0 * value);
                this._alpha = value;
            }
        }

        /// <summary>
        /// Gets the next value for the filter.
        /// </summary>
        /// <param name="value">Current value.</param>
        /// <returns>Current filtered value.</returns>
        public T Next(T value)
        {
            MonotonicTimestamp now = this._timeProvider.Timestamp;

            if (!this._initialized)
            {
                this._initialized = true;
                this._previousValue = value;
                this._previousTime = now;
                return value;
            }

            var timeDifferenceTotalSeconds = (now - this._previousTime).TotalSeconds;
            // Repeated timestamps return the stored value, so a sample with no time gap has no
            // effect.
            if (timeDifferenceTotalSeconds < double.Epsilon)
            {
                return this._previousValue;
            }

            // Only updated once the gap is known to be positive, so skipped samples do not move
            // the time base.
            this._previousTime = now;

            var scale = timeDifferenceTotalSeconds / MaxTimeWindowSeconds;

            if (scale < double.Epsilon)
            {
                return this._previousValue;
            }

            // Gaps longer than the window, e.g. 0.1 s against 0.067 s, give a scale above 1, so
            // the filter jumps straight to the new value.
            if (scale > 1.0)
            {
                this._previousValue = value;
                return value;
            }

            // The scale is the elapsed fraction of the window; for example, 0.033 s against 0.067
            // s gives 0.5. It is passed as the interpolation weight between the previous and new
            // values, in that argument order.
            var result = Lerp(this._previousValue, value, scale);
            this._previousValue = result;
            return result;
        }

        /// <summary>
        /// Reset the filter.
        /// </summary>
        public void Reset()
        {
            // The next sample becomes the new baseline and is returned unfiltered, along with its
            // timestamp.
            this._initialized = false;
        }

        protected abstract T Lerp(T a, T b, double t);
    }

    /// <summary>
    /// An exponential filter for double values based on a timestamp and value. 
    /// The resulting value is the exponentially smoothed filter value. 
    /// </summary>
    public class ExponentialFilter : ExponentialFilterBase<double>
    {
        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="timeProvider">Timeprovider that keeps track of time.</param>
        public ExponentialFilter(ITimeProvider timeProvider) : base(timeProvider)
        {
        }

        protected override double Lerp(double a, double b, double t)
        {
            return Tobii.Tech.NETCommon.Mathematics.MathHelper.LerpPrecise(a, b, t);
        }
    }

    /// <summary>
    /// A vector2 exponential filter that applies exponential smoothing per element.
    /// </summary>
    public class ExponentialFilterVector2 : ExponentialFilterBase<Vector2>
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="timeProvider">Timeprovider that keeps track of time.</param>
        public ExponentialFilterVector2(ITimeProvider timeProvider) : base(timeProvider)
        {
        }

        /// <summary>
        /// Gets the next value for the filter.
        /// </summary>
        /// <param name="x">Current x value.</param>
        /// <param name="y">Current y value.</param>
        /// <returns>Current filtered value.</returns>
        public Vector2 Next(double x, double y)
        {
            return Next(new Vector2(x, y));
        }

        protected override Vector2 Lerp(Vector2 a, Vector2 b, double t)
        {
            return Tobii.Tech.NETCommon.Mathematics.Vector2.LerpPrecise(ref a, ref b, t);
        }
    }
}
