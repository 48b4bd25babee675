namespace Tobii.Tech.NETCommon.Mathematics.Filtering
{
    using System;

    /// <summary>
    /// The easiest way to setup Beta and MinCutoff and get the best result is to start with MinCutoff = 0, and then increase Beta
    /// until getting an expected lag. Then observe the results until you have an acceptable amount of jitter, and this usually only
    /// consists of increasing MinCutoff to counter jitter.
    /// </summary>
    public class OneEuroFilter
    {
        /// <summary>
        /// Minimum cutoff. Decreasing it reduces jitter while generating more/longer lag.
        /// </summary>
        public float MinCutoff { get; set; } = 2.3F;

        /// <summary>
        /// Beta factor. Increasing it reduces lag while generating more jitter.
        /// </summary>
        public float Beta { get; set; } = 0.09F;

        /// <summary>
        /// Distance filter.
        /// </summary>
        LowPassFilter _distanceFilter = new LowPassFilter();

        /// <summary>
        /// Delta distance filter.
        /// </summary>
        LowPassFilter _deltaDistanceFilter = new LowPassFilter();

        /// <summary>
        /// Delta distance cut off.
        /// </summary>
        float _distanceCutOff = 1.0f;

        /// <summary>
        /// The time of last estimation. Time zero at the beginning.
        /// </summary>
        TimeSpan _lastTime = new TimeSpan(0);

        /// <summary>
        /// Performs the "one euro" estimation.
        /// </summary>
        /// <param name="value">Raw value to filter.</param>
        /// <param name="timestamp">Time stamp at which we record the value.</param>
        public float Next(float value, TimeSpan timestamp)
        {
            // Stays 0 on the first sample, so Alpha is called with rate 0; 1/rate is then
            // infinity, alpha becomes 1 and the raw value passes through unchanged to seed both
            // filters.
            float rate = 0;

            // Update the sampling frequency based on the time.
            if (_lastTime.TotalSeconds > double.Epsilon)
            {
                // A zero or negative gap (repeated or out-of-order timestamp) is caught below
                // rather than producing an infinite or negative rate.
                float time_span = (float)(timestamp - _lastTime).TotalSeconds;

                // Break on invalid timespan to prevent inf values.
                if (time_span < float.Epsilon)
                {
                    // Repeats the previous output without touching _lastTime, so a later valid
                    // sample is still measured against the last accepted one.
                    return _distanceFilter.Last();
                }

                // Sampling frequency in Hz; a 10 ms gap gives 100.
                rate = 1.0f / time_span;
            }

            // Only accepted samples advance the clock.
            _lastTime = timestamp;

            // Estimate the current variation per second.
            float deltaDistance = _distanceFilter.HasLastRawValue ? (value - _distanceFilter.Last()) * rate : 0.0f;
            // The derivative is smoothed at a fixed 1 Hz cutoff before it drives the adaptive
            // cutoff, so a single spike does not open the filter fully.
            float edDeltaDistance = _deltaDistanceFilter.Filter(deltaDistance, Alpha(rate, _distanceCutOff));

            // Use it to update the cutoff frequency.
            float cutoff = MinCutoff + Beta * Math.Abs(edDeltaDistance);

            // Filter the given value.
            return _distanceFilter.Filter(value, Alpha(rate, cutoff));
        }

        /// <summary>
        /// Estimate alpha.
        /// </summary>
        /// <param name="rate">Speed rate.</param>
        /// <param name="cutoff">Cut off value.</param>
        protected float Alpha(float rate, float cutoff)
        {
            // Time constant of a first-order low-pass; cutoff 2.3 Hz gives tau of about 0.069 s.
            float tau = 1.0f / (2.0f * MathHelper.Pi * cutoff);
            float time = 1.0f / rate;
            // Smoothing factor dt/(dt+tau); at 100 Hz with tau 0.069 s, alpha is about 0.127, and
            // a higher cutoff or longer gap pushes it toward 1.
            return 1.0f / (1.0f + tau / time);
        }
    }
}
