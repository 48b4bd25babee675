/*
 * Converts OS clock ticks to milliseconds. For example, at a frequency of 10,000,000 the factor is
 * 0.0001, and 25,000,000 ticks give 2500 ms. At the fallback frequency of 1000, the factor is 1.
 */
namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    public class Timestamper : ITimestamper
    {
        private readonly Win32OSClockSource _clockSource;
        private readonly double _factorMs;

        public Timestamper()
        {
            _clockSource = new Win32OSClockSource();
            // The factor is computed once, so each reading costs a single multiplication.
            _factorMs = 1000.0 / _clockSource.Frequency;
        }

        public double GetTimestampMs()
        {
            return _clockSource.TickCount * _factorMs;
        }

        public ITimestampedData<T> Timestamp<T>(T data)
        {
            return new TimestampedData<T>
            {
                Data = data,
                Timestamp = GetTimestampMs()
            };
        }
    }
}
