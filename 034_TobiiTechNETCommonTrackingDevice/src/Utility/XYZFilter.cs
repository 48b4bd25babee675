/*
 * Applies one independent OneEuroFilter per axis to 3D samples, converting the shared microsecond
 * timestamp to a TimeSpan so that all three axis filters see the same time.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.Utility
{
    using Mathematics;

    internal class XYZFilter
    {
        /// <summary>
        /// Each axis keeps separate timing and smoothing state.
        /// </summary>
        private readonly OneEuroFilter _xFilter;
        private readonly OneEuroFilter _yFilter;
        private readonly OneEuroFilter _zFilter;

        public XYZFilter()
        {
            this._xFilter = new OneEuroFilter();
            this._yFilter = new OneEuroFilter();
            this._zFilter = new OneEuroFilter();
        }

        // Number of internal ticks (10 000 per ms) per microsecond
        readonly long TicksPerMicrosecond = System.TimeSpan.FromMilliseconds(1).Ticks / 1000;

        public Vector3 Filter(float x, float y, float z, long timestamp_us)
        {
            // One microsecond is 10 ticks, so 1500 µs becomes 15000 ticks, which is 1.5 ms.
            var timestamp = System.TimeSpan.FromTicks(timestamp_us * TicksPerMicrosecond);

            return new Vector3
            {
                X = this._xFilter.Next(x, timestamp),
                Y = this._yFilter.Next(y, timestamp),
                Z = this._zFilter.Next(z, timestamp)
            };
        }
    }
}
