/*
 * Converts Win32OSClockSource tick counts to milliseconds or microseconds by multiplying by
 * factors computed once from the clock frequency. Timestamp wraps data with the millisecond
 * reading.
 */
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
	public class Timestamper : ITimestamper
	{
		private readonly Win32OSClockSource _clockSource;
		private readonly double _factorMs;
		private readonly double _factorUs;

		public Timestamper()
		{
			_clockSource = new Win32OSClockSource();

			// For example, with a 10,000,000 Hz counter _factorMs is 0.0001, so 25,000,000 ticks
			// read as 2,500 ms; with the 1000 Hz fallback the factor is 1.
			_factorMs = 1000.0 / _clockSource.Frequency;
			_factorUs = 1000000.0 / _clockSource.Frequency;
		}

		public ITimestampedData<T> Timestamp<T>(T data)
		{
			return new TimestampedData<T>()
			{
				Data = data,
				Timestamp = GetTimestampMs()
			};
		}

		public double GetTimestampMs()
		{
			return _clockSource.TickCount * _factorMs;
		}

		public double GetTimestampUs()
		{
			return _clockSource.TickCount * _factorUs;
		}
	}
#pragma warning restore 1591
}
