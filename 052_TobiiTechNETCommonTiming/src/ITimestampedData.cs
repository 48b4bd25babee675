/*
 * Pairs a value with a double timestamp; the generic interface adds covariant typed Data.
 */
namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
	public interface ITimestampedData<out T> : ITimestampedData
	{
		T Data { get; }
	}

	public interface ITimestampedData
	{
		double Timestamp { get; }
	}
#pragma warning restore 1591
}
