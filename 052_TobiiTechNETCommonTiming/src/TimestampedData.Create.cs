using System;

namespace Tobii.Tech.NETCommon.Timing
{
	/// <summary>
	/// Builds <see cref="TimestampedData{T}"/> with the data type inferred. Without a timestamp the
	/// item is as old as <see cref="TimestampedData{T}.Default"/>.
	/// </summary>
	public static class TimestampedData
	{
		public static TimestampedData<T> Create<T>(T data, double timestamp = double.NegativeInfinity)
		{
			return new TimestampedData<T> { Data = data, Timestamp = timestamp };
		}

		public static TimestampedData<Tuple<T1, T2>> Create<T1, T2>(T1 data1, T2 data2, double timestamp)
		{
			return Create(Tuple.Create(data1, data2), timestamp);
		}

		public static TimestampedData<Tuple<T1, T2, T3>> Create<T1, T2, T3>(T1 data1, T2 data2, T3 data3, double timestamp)
		{
			return Create(Tuple.Create(data1, data2, data3), timestamp);
		}

		/// <summary>
		/// The item's data mapped through the selector, with the same timestamp.
		/// </summary>
		public static TimestampedData<TResult> Transform<T, TResult>(this ITimestampedData<T> self, Func<T, TResult> selector)
		{
			return Create(selector(self.Data), self.Timestamp);
		}
	}
}
