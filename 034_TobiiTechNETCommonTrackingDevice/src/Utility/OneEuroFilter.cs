/*
 * Smooths a scalar stream adaptively: Next derives a rate from the time since the previous sample,
 * smooths the value's rate of change at a fixed 1 Hz cutoff, and raises the value cutoff with that
 * change, so fast motion lags less.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.Utility
{
    using System;

    internal class OneEuroFilter
    {
        private LowPassFilter _distanceFilter = new LowPassFilter();
        private LowPassFilter _deltaDistanceFilter = new LowPassFilter();
        private float _distanceCutOff = 1f; // Cutoff frequency for derivative is fixed at 1 Hz
        private TimeSpan _lastTime = new TimeSpan(0);

        public float MinCutoff { get; set; } = 2.3f;
        public float Beta { get; set; } = 0.09f;

        public float Next(float value, TimeSpan timestamp)
        {
            float rate = 0;
            // A zero _lastTime means there is no earlier sample, so rate stays 0.
            if (_lastTime.TotalSeconds > double.Epsilon)
            {
                var te = (float)(timestamp - _lastTime).TotalSeconds; 
                // Repeated or earlier timestamps return the last output and leave _lastTime
                // unchanged.
                if (te < float.Epsilon)
                    return _distanceFilter.Last();
                rate = 1.0f / te;
            }

            _lastTime = timestamp;

            var value_delta = _distanceFilter.HasLastRawValue ? (value - _distanceFilter.Last()) * rate : 0f;

            // Retrieve the filtered_distance_change
            float distanceChange = _deltaDistanceFilter.Filter(value_delta, Alpha(rate, _distanceCutOff));

            // New cutoff frequency based on distance_change
            float cutoff = MinCutoff + Beta * Math.Abs(distanceChange);

            // Filter the given value.
            return _distanceFilter.Filter(value, Alpha(rate, cutoff));
        }

        // Calculates the alpha parameter for the filter.
        protected float Alpha(float rate, float cutoff)
        {
            const float tau = (float)(2 * Math.PI);
            float te = 1.0f / rate;
            float r = 1.0f / (tau * cutoff);
            // At rate 60 and cutoff 2.3, r/te is about 4.15 and alpha about 0.19; rate 0 gives
            // alpha 1.
            return 1.0f / (1.0f + r / te);
        }
    }
}
