using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Provides an interface to the time source used by the time manager.
/// </summary>
public interface ITimeProvider
{
	/// <summary>
	/// Gets the current time expressed according to its source's real-time or virtual-time
	/// clock stored as UTC.
	/// </summary>
	DateTime UtcNow { get; }

	/// <summary>
	/// Gets <see cref="TimeZoneInfo"/> that describe the time zone the current EyeX Host operates in.
	/// </summary>
	TimeZoneInfo LocalTimeZone { get; }

	/// <summary>
	/// Gets the current monotonic timestamp.
	/// </summary>
	MonotonicTimestamp Timestamp { get; }

	/// <summary>Gets the number of milliseconds elapsed since the system started.</summary>
	uint SystemTickCountMilliseconds { get; }
	}
}
