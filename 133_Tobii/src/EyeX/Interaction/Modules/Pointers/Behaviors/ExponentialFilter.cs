/*
 * Smooths a series of values by blending each new sample with the last output, giving the new
 * sample more weight the more time has passed since the previous step. Alpha sets a time window,
 * and a gap longer than that window snaps straight to the new value. The first call after
 * construction or Reset returns its input unchanged and seeds the state. Subclasses supply the
 * interpolation for double and Vector2.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public abstract class ExponentialFilterBase<T> where T : struct
    {
        public const double DefaultAlpha = 0.5;

        private double _alpha;
        private T _previousValue;
        private bool _initialized;
        private double MaxTimeWindowSeconds { get; set; }
        private MonotonicTimestamp _previousTime;
        private readonly ITimeProvider _timeProvider;

        protected ExponentialFilterBase(ITimeProvider timeProvider)
        {
            Alpha = DefaultAlpha;
            _initialized = false;
            _timeProvider = timeProvider;
        }

        public double Alpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("Alpha must be greater than zero");
                }

                // "1 / AccpetableFPSDropRatio" should be the number of frames that could be dropped to 
                //   get to an acceptable movement error state (the enter radius)
                var AccpetableFPSDropRatio = 30.0;
                // Example: the default alpha of 0.5 gives 1 / (30 × 0.5) ≈ 0.0667 s, and an alpha
                // of 2 gives ≈ 0.0167 s. A larger alpha shortens the window, so output follows
                // input faster.
                MaxTimeWindowSeconds = 1.0 / (AccpetableFPSDropRatio * value);
                _alpha = value;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "No method attached to this field is designed to accept nulls.")]
        public T Next(T value)
        {
            var now = _timeProvider.Timestamp;

            if (_initialized == false)
            {
                _initialized = true;
                _previousValue = value;
                _previousTime = now;
                return value;
            }

            var timeSpan = (now - _previousTime).TotalSeconds;
            // A zero gap returns the previous output without advancing _previousTime, so the next
            // gap is measured from the last real step.
            var noProgress = timeSpan < Double.Epsilon;
            if (noProgress)
            {
                // No time has passed since the last update
                return _previousValue;
            }
            else
            {
                _previousTime = now;
            }

            // t is the fraction of the time window that has elapsed since the previous step.
            var t = timeSpan / MaxTimeWindowSeconds;

            if (t < Double.Epsilon)
            {
                return _previousValue;
            }

            // Example: with the default 0.0667 s window, a 0.1 s gap gives t ≈ 1.5, so the output
            // jumps to the new value.
            if (t > 1)
            {
                _previousValue = value;
                return value;
            }

            // The stored value comes first, so t is the new value's share... t = 0 keeps the stored value. Example:
            // with a window of 0.0667 s and a step of 0.033 s, t ≈ 0.5, and the result lies
            // halfway between the two values.
            var result = Lerp(_previousValue, value, t);
            _previousValue = result;
            return result;
        }

        public void Reset()
        {
            // Only the flag is cleared; the next Next overwrites the stored value and time.
            _initialized = false;
        }

        protected abstract T Lerp(T a, T b, double t);
    }

    public class ExponentialFilter : ExponentialFilterBase<double>
    {
        public ExponentialFilter(ITimeProvider timeProvider) : base(timeProvider)
        {
        }

        protected override double Lerp(double a, double b, double t)
        {
            return MathHelper.LerpPrecise(a, b, t);
        }
    }

    public class ExponentialFilterVector2 : ExponentialFilterBase<Vector2>
    {
        public ExponentialFilterVector2(ITimeProvider timeProvider) : base(timeProvider)
        {
        }

        /// <summary>
        /// Wraps the two components into a Vector2 and runs the same filtering step.
        /// </summary>
        public Vector2 Next(double x, double y)
        {
            return Next(new Vector2(x, y));
        }

        protected override Vector2 Lerp(Vector2 a, Vector2 b, double t)
        {
            return Vector2.LerpPrecise(ref a, ref b, t);
        }
    }
}
