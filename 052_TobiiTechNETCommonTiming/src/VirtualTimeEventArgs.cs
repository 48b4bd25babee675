using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Data for event triggered whenever the <see cref="VirtualTimeProvider.Time" /> changes.
/// </summary>
public sealed class VirtualTimeEventArgs
{
	/// <summary>
	/// Initializes a new instance of the VirtualTimeEventArgs class with data
	/// that reflects the current time.
	/// </summary>
	/// <param name="dateTime"></param>
	/// <param name="timestamp"></param>
	/// <param name="stepCount"></param>
	public VirtualTimeEventArgs(DateTime dateTime, MonotonicTimestamp timestamp, int stepCount)
	{
		// The values are captured when the event is raised, so handlers see a snapshot even if the
		// provider ticks again during dispatch.
		Time = dateTime;
		Timestamp = timestamp;
		// Counts Tick calls only. Setting Time directly or calling Yield leaves it unchanged.
		TickStepCount = stepCount;
	}

	/// <summary>
	/// Gets the <see cref="T:System.DateTime"/> of this time change event.
	/// </summary>
	public DateTime Time { get; }

	/// <summary>
	/// Gets the <see cref="MonotonicTimestamp"/> timestamp of this time change event.
	/// </summary>
	public MonotonicTimestamp Timestamp { get; }

	/// <summary>
	/// Gets the counter of time steps that have passed.
	/// </summary>
	public int TickStepCount { get; }
}
}
