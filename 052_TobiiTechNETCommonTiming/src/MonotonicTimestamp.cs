using System;
using System.Runtime.InteropServices;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Timestamp with millisecond resolution.
/// </summary>
public struct MonotonicTimestamp :
	IComparable,
	IComparable<MonotonicTimestamp>,
	IEquatable<MonotonicTimestamp>
{
#pragma warning disable 1591
	/// <summary>
	/// Performance-counter ticks per second, read once when the type is first used.
	/// </summary>
	public static readonly long Frequency;
	/// <summary>
	/// TimeSpan ticks (100 ns) per counter tick. At 3,000,000 Hz this is 10,000,000 / 3,000,000 ≈
	/// 3.333.
	/// </summary>
	private static readonly double TickFrequency;

	public static readonly MonotonicTimestamp MinValue = new MonotonicTimestamp(long.MinValue);
	public static readonly MonotonicTimestamp MaxValue = new MonotonicTimestamp(long.MaxValue);

	public static MonotonicTimestamp Now()
	{
		long now;
		NativeMethods.QueryPerformanceCounter(out now);
		return new MonotonicTimestamp(now);
	}

	/// <summary>
	/// Takes TimeSpan ticks and converts them to counter units, truncating. At 3,000,000 Hz,
	/// FromTicks(10,000,000) (one second) gives 3,000,000 raw ticks.
	/// </summary>
	public static MonotonicTimestamp FromTicks(long ticks)
	{
		return new MonotonicTimestamp(TimeSpanToRawTicks(TimeSpan.FromTicks(ticks)));
	}

	/// <summary>
	/// These are counter units, not TimeSpan ticks, and mean something only relative to other
	/// timestamps from the same source.
	/// </summary>
	public long RawTicks { get; }

	static MonotonicTimestamp()
	{
		long value;
		// A throw in a static constructor makes every later use of the type fail with
		// TypeInitializationException.
		if (!NativeMethods.QueryPerformanceFrequency(out value))
			throw new PlatformNotSupportedException("Requires Windows XP or later");

		Frequency = value;
		TickFrequency = (double)TimeSpan.TicksPerSecond/Frequency;
	}

	internal static MonotonicTimestamp FromRawTick(long rawTicks)
	{
		return new MonotonicTimestamp(rawTicks);
	}

	private MonotonicTimestamp(long internalTicks)
	{
		RawTicks = internalTicks;
	}

	internal static TimeSpan InternalTicksToTimeSpan(long rawTicks)
	{
		// The double scaling truncates toward zero, so a round trip through TimeSpanToRawTicks can
		// lose a tick.
		return new TimeSpan((long)(rawTicks * TickFrequency));
	}

	private static long TimeSpanToRawTicks(TimeSpan timeSpan)
	{
		// Truncates toward zero. Spans shorter than one counter tick become zero.
		return (long)(timeSpan.Ticks / TickFrequency);
	}

	/// <remarks>
	/// Two objects are considered equal if they have the same tick count.
	/// </remarks>
	/// <inheritdoc />
	public override bool Equals(object obj)
	{
		if (obj == null)
			return false;
		// A non-timestamp argument is never equal.
		return obj is MonotonicTimestamp && Equals((MonotonicTimestamp)obj);
	}

	/// <inheritdoc />
	public bool Equals(MonotonicTimestamp other)
	{
		return other.RawTicks == RawTicks;
	}

	/// <inheritdoc />
	public int CompareTo(MonotonicTimestamp other)
	{
		var otherTicks = other.RawTicks;
		var thisTicks = RawTicks;
		// Compares the values directly instead of subtracting them, so MinValue and MaxValue
		// compare correctly without overflow.
		return thisTicks < otherTicks ? -1 : thisTicks > otherTicks ? 1 : 0;
	}

	/// <summary>
	/// Comparison with null object is considered valid and returns 1.
	/// </summary>
	/// <returns>In all cases, except otherwise specified in <see cref="CompareTo"/>.</returns>
	public int CompareTo(object obj)
	{
		// A null argument sorts before every timestamp.
		if (obj == null)
			return 1;
		if (!(obj is MonotonicTimestamp))
			throw new ArgumentException("obj must be MonotonicTimestamp");
		return CompareTo((MonotonicTimestamp)obj);
	}

	/// <inheritdoc />
	public override int GetHashCode()
	{
		return RawTicks.GetHashCode();
	}

	/// <inheritdoc />
	public override string ToString()
	{
		return RawTicks.ToString();
	}

	/// <summary>
	/// Equality based on <see cref="Equals(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp)"/>
	/// </summary>
	public static bool operator ==(MonotonicTimestamp t0, MonotonicTimestamp t1)
	{
		return t0.RawTicks == t1.RawTicks;
	}

	/// <summary>
	/// Not equality based on <see cref="Equals(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp)"/>
	/// </summary>
	public static bool operator !=(MonotonicTimestamp t0, MonotonicTimestamp t1)
	{
		return !(t0.RawTicks == t1.RawTicks);
	}

	/// <returns>
	/// <see cref="CompareTo(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp)"/>
	/// </returns>
	public static bool operator <(MonotonicTimestamp t0, MonotonicTimestamp t1)
	{
		return t0.CompareTo(t1) < 0;
	}

	/// <returns>
	/// <see cref="CompareTo(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp)"/>
	/// </returns>
	public static bool operator >(MonotonicTimestamp t0, MonotonicTimestamp t1)
	{
		return t0.CompareTo(t1) > 0;
	}

	/// <returns>
	/// <see cref="CompareTo(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp)"/>
	/// </returns>
	public static bool operator <=(MonotonicTimestamp t0, MonotonicTimestamp t1)
	{
		return t0.CompareTo(t1) <= 0;
	}

	/// <returns>
	/// <see cref="CompareTo(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp)"/>
	/// </returns>
	public static bool operator >=(MonotonicTimestamp t0, MonotonicTimestamp t1)
	{
		return t0.CompareTo(t1) >= 0;
	}

	/// <summary>
	/// Converts the difference of the two timestamps to <see cref="TimeSpan"/>.
	/// </summary>
	public static TimeSpan operator -(MonotonicTimestamp to, MonotonicTimestamp from)
	{
		// The difference is taken in raw ticks before conversion. It is negative when 'to' is
		// earlier than 'from'.
		return InternalTicksToTimeSpan(to.RawTicks - from.RawTicks);
	}

	public static MonotonicTimestamp operator +(MonotonicTimestamp t0, TimeSpan t1)
	{
		// The span is converted and truncated on its own, so (t + a) + b can differ from t + (a +
		// b) by one raw tick.
		return new MonotonicTimestamp(t0.RawTicks + TimeSpanToRawTicks(t1));
	}

	public static MonotonicTimestamp operator -(MonotonicTimestamp t0, TimeSpan t1)
	{
		return new MonotonicTimestamp(t0.RawTicks - TimeSpanToRawTicks(t1));
	}

	#region Nested Type: NativeMethods

	private static class NativeMethods
	{
		[DllImport("kernel32.dll")]
		public static extern bool QueryPerformanceCounter(out long value);

		[DllImport("kernel32.dll")]
		public static extern bool QueryPerformanceFrequency(out long value);
	}

	#endregion Nested Type: NativeMethods

#pragma warning restore 1591
}
}
