/*
 * Mutable holder of a data value and a double timestamp.
 */
namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
	public class TimestampedData<T> : ITimestampedData<T>
	{
		/// <summary>
		/// This shared instance has a negative-infinity timestamp, which sorts before every finite
		/// timestamp.
		/// </summary>
		public static TimestampedData<T> Default = new TimestampedData<T>()
		{
			Timestamp = double.NegativeInfinity,
			Data = default(T)
		};

		public double Timestamp { get; set; }
		public T Data { get; set; }
	}
#pragma warning restore 1591
}
