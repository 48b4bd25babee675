using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Returns the duration of the current session.
/// </summary>
/// <remarks>
/// The time of creation of the first session is used as time start.
/// </remarks>
public sealed class SessionDuration : ISessionDuration
{
private readonly ITimeProvider _timeProvider;
private MonotonicTimestamp _timestamp;

/// <summary>
/// Initializes a new instance of the <see cref="SessionDuration"/> class. Get the duration from the creation of the object until the first call to 
/// <see cref="StartNewSession"/>.
/// </summary>
public SessionDuration(ITimeProvider timeProvider)
{
_timeProvider = timeProvider;
// The first session starts at construction, so the first StartNewSession call measures from here.
_timestamp = _timeProvider.Timestamp;
}

/// <inheritdoc />
public ITimeProvider TimeProvider
{
get { return _timeProvider; }
}

/// <inheritdoc />
public TimeSpan StartNewSession()
{
// Reading and updating the start are separate steps. AtomicSessionDuration does both in one
// exchange.
var timestamp = _timeProvider.Timestamp;
var duration = timestamp - _timestamp;

// Update time to remember the start of the next session.
_timestamp = timestamp;

return duration;
}
}
}
