namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Wrapper around the OS Clock function.
/// </summary>
#pragma warning disable 1591
public interface IOSClockSource
{
		bool IsHighResolutionClockSource { get; }

	long Frequency { get; }

	/// <summary>
	/// Measured in Frequency ticks per second.
	/// </summary>
	long TickCount { get; }
}
#pragma warning restore 1591
}
