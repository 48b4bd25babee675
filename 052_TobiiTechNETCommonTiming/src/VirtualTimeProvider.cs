using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// A virtual time provider that runs by manually updating the time by calling <see
/// cref="Tick(System.TimeSpan)"/> or <see cref="Time"/>.
/// </summary>
/// <remarks>
/// May be used for unit-testing purposes or to simulate a time source you might not have access to.
/// </remarks>
#pragma warning disable 1591
public sealed class VirtualTimeProvider : ITimeProvider
{
/// <summary>
/// A fixed start keeps virtual-time runs independent of the real clock.
/// </summary>
public static readonly DateTime DefaultDateTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

private DateTime _utcNow;
private TimeSpan _autoTickPeriod;
private readonly bool _allowTimeChangeBackwards;
private MonotonicTimestamp _timestamp;
private int _stepCount;

/// <summary>
/// Occurs when the <see cref="Time"/> changes, such as,
/// every time the <see cref="Time"/> data property is explicitly set,
/// and every time the <see cref="Tick(System.TimeSpan)"/> method is called.
/// </summary>
public event EventHandler<VirtualTimeEventArgs> TimeChanged;

public VirtualTimeProvider()
	: this(DefaultDateTime, TimeZoneInfo.Utc, false)
{
}

public VirtualTimeProvider(DateTime initialTime, TimeZoneInfo localTimeZone, bool allowTimeChangeBackwards = false)
{
	_utcNow = ToUtc(initialTime, localTimeZone);
	// Under an attached debugger the timestamp starts at zero, otherwise at the initial UTC time's
	// ticks, so raw values differ between those runs.
	_timestamp = MonotonicTimestamp.FromTicks(System.Diagnostics.Debugger.IsAttached ? 0 : _utcNow.Ticks);
	LocalTimeZone = localTimeZone;
	_allowTimeChangeBackwards = allowTimeChangeBackwards;
}
	
/// <summary>
/// The monotonic clock starts at the given TimeSpan ticks, while the wall clock stays at
/// DefaultDateTime.
/// </summary>
public VirtualTimeProvider(long ticks)
{
	_utcNow = ToUtc(DefaultDateTime, TimeZoneInfo.Utc);
	_timestamp = MonotonicTimestamp.FromTicks(ticks);
	LocalTimeZone = TimeZoneInfo.Utc;
	_allowTimeChangeBackwards = false;
}

/// <inheritdoc />
public DateTime UtcNow => Time;

/// <inheritdoc />
public TimeZoneInfo LocalTimeZone { get; set; }

/// <inheritdoc />
public MonotonicTimestamp Timestamp
{
	get
	{
		// With auto tick on, every read advances time, raises TimeChanged and can fire virtual
		// timers.
		if (_autoTickPeriod != TimeSpan.Zero)
			Tick(_autoTickPeriod);
		return _timestamp;
	}

	private set { _timestamp = value; }
}

/// <inheritdoc />
public uint SystemTickCountMilliseconds =>
	TickCountMillisecondsFromRawTicks(_timestamp.RawTicks);

/// <summary>
/// Gets or sets the current, virtual time as a <see cref="T:System.DateTime"/>.
/// </summary>
/// <exception cref="T:System.Exception">
/// Thrown on an attempt to set the time to a <see cref="T:System.DateTime"/> in the past.
/// </exception>
/// <remarks>
/// Setting the time causes the event <see cref="TimeChanged"/> to be triggered.
/// Also, if an auto tick period is set via <see cref="SetAutoTick"/>, the time is incremented with that period
/// each time this property is read.
/// </remarks>
public DateTime Time
{
	get
	{
		if (_autoTickPeriod != TimeSpan.Zero)
			Tick(_autoTickPeriod);
		return _utcNow;
	}
	set
	{
		var utc = ToUtc(value, LocalTimeZone);
		// Only wall time is checked. Setting Time never moves the monotonic timestamp; only Tick
		// does.
		if (utc < _utcNow && !_allowTimeChangeBackwards)
			throw new Exception("Cannot move backwards in time. Explicitly enable via constructor flag if desired.");

		_utcNow = utc;
		// Raised synchronously on the caller's thread, so virtual timer callbacks run inside this
		// setter.
		TimeChanged?.Invoke(this, new VirtualTimeEventArgs(_utcNow, _timestamp, _stepCount));
	}
}

/// <summary>
/// Sets this time-provider' time source to automatically update its time (akin to <see
/// cref="Tick(System.TimeSpan)"/>) every time its <see cref="DateTime"/> or <see cref="MonotonicTimestamp"/> is read.
/// </summary>
/// <param name="period">Period to automatically update the timer with. Specify <see
/// cref="TimeSpan.Zero"/> to disable auto ticking.</param>
public void SetAutoTick(TimeSpan period)
{
	if (period < TimeSpan.Zero)
		throw new ArgumentOutOfRangeException("period must be zero or positive");
	_autoTickPeriod = period;
}

/// <summary>
/// Increments the current time.
/// </summary>
/// <param name="deltaTime">The time to increment with.</param>
/// <remarks>
/// This causes the event <see cref="TimeChanged"/> to be triggered.
/// </remarks>
public void Tick(TimeSpan deltaTime)
{
	// The timestamp and step count advance before Time is set, so handlers receive the new
	// timestamp.
	_timestamp += deltaTime;
	_stepCount++;
	// Reads _utcNow rather than Time, so an auto tick is not applied again here.
	Time = _utcNow + deltaTime;
}

/// <inheritdoc cref="Tick(System.TimeSpan)"/>
public void TickMilliseconds(double milliseconds)
{
	Tick(TimeSpan.FromMilliseconds(milliseconds));
}

/// <inheritdoc cref="Tick(System.TimeSpan)"/>
public void TickSeconds(double seconds)
{
	Tick(TimeSpan.FromSeconds(seconds));
}

/// <inheritdoc cref="Tick(System.TimeSpan)"/>
public void TickMinutes(double minutes)
{
	Tick(TimeSpan.FromMinutes(minutes));
}

/// <inheritdoc cref="Tick(System.TimeSpan)"/>
public void TickHours(double hours)
{
	Tick(TimeSpan.FromHours(hours));
}

/// <inheritdoc cref="Tick(System.TimeSpan)"/>
public void TickDays(double days)
{
	Tick(TimeSpan.FromDays(days));
}

/// <summary>
/// Raises <see cref="TimeChanged"/> with the current time, without changing the time.
/// </summary>
public void Yield()
{
	// Lets timers that are already due at the current timestamp fire without advancing time.
	TimeChanged?.Invoke(this, new VirtualTimeEventArgs(_utcNow, _timestamp, _stepCount));
}

private static DateTime ToUtc(DateTime time, TimeZoneInfo timeZone)
{
	switch (time.Kind)
	{
	case DateTimeKind.Utc: return time;
	// A Local kind is converted with the machine's zone, not LocalTimeZone. Only Unspecified uses
	// timeZone.
	case DateTimeKind.Local: return time.ToUniversalTime();
	default:
		return TimeZoneInfo.ConvertTimeToUtc(time, timeZone);
	}
}

/// <summary>
/// Mirrors the 32-bit tick-count wrap: milliseconds are floored and masked to 32 bits. For example,
/// 4,294,967,296 + 5 ms gives 5.
/// </summary>
private static uint TickCountMillisecondsFromRawTicks(long rawTicks) =>
	(uint) ((ulong) Math.Floor(MonotonicTimestamp.InternalTicksToTimeSpan(rawTicks).TotalMilliseconds) &
				  0xFFFFFFFFUL);
}
#pragma warning restore 1591
}
