/*
 * Smooths 2D and 3D samples by running one independent OneEuroFilter per axis, all fed the same
 * timestamp converted from microseconds to a TimeSpan. Each OneEuroFilter keeps its running state
 * in two LowPassFilter instances, defined here, which carry the last smoothed value from call to
 * call. The MinCutoff and Beta setters push one value to every axis, while the getters read only
 * the X filter.
 */
using System;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Mathematics.Filtering
{
    /// <summary>
    /// Exponential smoothing: the output is alpha*x + (1-alpha)*previous output, so alpha near 1
    /// follows the input and alpha near 0 holds the old value; for example, alpha 0.25, previous 10
    /// and x 20 give 12.5.
    /// </summary>
    class LowPassFilter
    {
        float _hatXPrev;
        bool _firstTime = true;

        public bool HasLastRawValue => !_firstTime;

        public float Last()
        {
            return _hatXPrev;
        }

        public float Filter(float x, float alpha)
        {
            float hatXprev;
            // The first sample seeds the state unchanged, whatever alpha is; until then Last
            // returns 0.
            if (_firstTime)
            {
                _firstTime = false;
                hatXprev = x;
            }
            else
            {
                hatXprev = alpha * x + (1.0f - alpha) * _hatXPrev;
            }

            _hatXPrev = hatXprev;
            return hatXprev;
        }
    }

    public class OneEuroFilter2d
    {
        private readonly OneEuroFilter _xFilter;
        private readonly OneEuroFilter _yFilter;

        /// <summary>
        /// This is 10 ticks per microsecond, since a tick is 100 ns; for example, 1500 us becomes
        /// 15000 ticks, or 1.5 ms.
        /// </summary>
        private readonly long TicksPerMicrosecond = TimeSpan.FromMilliseconds(1.0).Ticks / 1000;

        public OneEuroFilter2d()
        {
            _xFilter = new OneEuroFilter();
            _yFilter = new OneEuroFilter();
        }

        public float MinCutoff
        {
            // Reports the X axis only; the axes stay equal because this setter is the only way to
            // change them.
            get => _xFilter.MinCutoff;
            set => _xFilter.MinCutoff = _yFilter.MinCutoff = value;
        }

        public float Beta
        {
            get => _xFilter.Beta;
            set => _xFilter.Beta = _yFilter.Beta = value;
        }

        public Vector2 Filter(float x, float y, long timestamp_us)
        {
            var timestamp = TimeSpan.FromTicks(timestamp_us * TicksPerMicrosecond);
            return new Vector2
            {
                X = _xFilter.Next(x, timestamp),
                Y = _yFilter.Next(y, timestamp)
            };
        }
    }

    public class OneEuroFilter3d
    {
        private readonly OneEuroFilter _xFilter;
        private readonly OneEuroFilter _yFilter;
        private readonly OneEuroFilter _zFilter;

        private readonly long TicksPerMicrosecond = TimeSpan.FromMilliseconds(1.0).Ticks / 1000;

        public OneEuroFilter3d()
        {
            _xFilter = new OneEuroFilter();
            _yFilter = new OneEuroFilter();
            _zFilter = new OneEuroFilter();
        }

        public float MinCutoff
        {
            get => _xFilter.MinCutoff;
            set => _xFilter.MinCutoff = _yFilter.MinCutoff = _zFilter.MinCutoff = value;
        }

        public float Beta
        {
            get => _xFilter.Beta;
            set => _xFilter.Beta = _yFilter.Beta = _zFilter.Beta = value;
        }

        public Vector3 Filter(float x, float y, float z, long timestamp_us)
        {
            var timestamp = TimeSpan.FromTicks(timestamp_us * TicksPerMicrosecond);
            return new Vector3
            {
                X = _xFilter.Next(x, timestamp),
                Y = _yFilter.Next(y, timestamp),
                Z = _zFilter.Next(z, timestamp)
            };
        }
    }
}
