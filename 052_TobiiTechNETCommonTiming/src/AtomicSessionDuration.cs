using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Returns the duration of the current session.
/// </summary>
/// <remarks>
/// The time of creation of the first session is used as time start.
/// </remarks>
public sealed class AtomicSessionDuration : ISessionDuration
{
private readonly ITimeProvider _timeProvider;
/// <summary>
/// Kept as a raw long so it can be swapped with Interlocked.Exchange, which has no overload for the
/// struct.
/// </summary>
private long _rawTicks;

/// <summary>
/// Initializes a new instance of the <see cref="AtomicSessionDuration"/> class. Get the duration from the creation 
/// of the object until the first call to <see cref="StartNewSession"/>.
/// </summary>
public AtomicSessionDuration(ITimeProvider timeProvider)
{
_timeProvider = timeProvider;
_rawTicks = _timeProvider.Timestamp.RawTicks;
}

/// <inheritdoc />
public ITimeProvider TimeProvider
{
get { return _timeProvider; }
}

/// <inheritdoc />
public System.TimeSpan StartNewSession()
{
// The exchange stores this timestamp and returns the previous start in one step, so each start is
// handed to exactly one caller.
var timestamp = _timeProvider.Timestamp;

// Update time to remember the start of the next session.
return timestamp - MonotonicTimestamp.FromRawTick(Interlocked.Exchange(ref _rawTicks, timestamp.RawTicks));
}
}
}
