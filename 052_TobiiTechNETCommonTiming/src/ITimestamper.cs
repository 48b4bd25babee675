/*
 * Reads a clock in milliseconds or microseconds and stamps values with the millisecond reading.
 */
namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
	public interface ITimestamper
	{
		double GetTimestampMs();
		double GetTimestampUs();
		ITimestampedData<T> Timestamp<T>(T data);
	}
#pragma warning restore 1591
}
