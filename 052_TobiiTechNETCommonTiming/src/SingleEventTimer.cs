/*
 * Runs a callback once on a thread-pool thread after a delay, creating a fresh
 * System.Threading.Timer on each Start. All fields are guarded by one lock. Each Start tags its
 * timer with a new token object, so a callback from a replaced timer that has already fired sees a
 * mismatched token and does nothing. Cancel and Dispose drop the timer and the pending callback,
 * and Start after Dispose throws.
 */
using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Invokes a callback once after a given duration, unless canceled or restarted.
/// </summary>
public sealed class SingleEventTimer : ISingleEventTimer
{
#region Constructor-related

/// <summary>
/// Constructor.
/// </summary>
public SingleEventTimer()
{
}

#endregion Constructor-related

#region Methods

/// <inheritdoc />
public void Start(TimeSpan duration, Action elapsedCallback)
{
lock (_lock)
{
if (_disposed)
throw new ObjectDisposedException(GetType().ToString());
DisposeTimerInsideLock();
_elapsedCallback = elapsedCallback;
_canceled = false;
_timerToken = new object();
_timer = new Timer(Timer_Callback, _timerToken, duration, Timeout.InfiniteTimeSpan);
}
}

/// <inheritdoc />
public void Cancel()
{
lock (_lock)
{
_canceled = true;
DisposeTimerInsideLock();
}
}

/// <inheritdoc />
public void Dispose()
{
lock (_lock)
{
_disposed = true;
DisposeTimerInsideLock();
}
}

#endregion Methods

#region Private functionality

private void Timer_Callback(object state)
{
Action elapsedCallback;
lock (_lock)
{
elapsedCallback = _elapsedCallback;
if (_disposed || _canceled || state != _timerToken)
return;
// This clears _elapsedCallback, which is why the callback was copied first.
DisposeTimerInsideLock();
}

// The callback runs outside the lock, so the lock is not held while caller code executes.
elapsedCallback();
}

private Timer _timer;
private object _timerToken;
private readonly object _lock = new object();
private Action _elapsedCallback;
private bool _disposed;
private bool _canceled;

/// <summary>
/// Must be called within a lock.
/// </summary>
private void DisposeTimerInsideLock()
{
if (_timer != null)
{
_timer.Dispose();
_timer = null;
_elapsedCallback = null;
}
}

#endregion Private functionality
}
}
