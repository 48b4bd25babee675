using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// A wrapper of the <see cref="Timer"/> class that uses the <see cref="VirtualTimeProvider"/> as reference.
/// </summary>
/// <remarks>
/// When the timer expires, its functions delegate is invoked exactly once for each change of <see
/// cref="VirtualTimeProvider.Time"/> that went above the timeout, but before again calling <see
/// cref="ITimer.Change(System.TimeSpan,System.TimeSpan)"/>. You may also force an earlier timeout invokation
/// by calling <see cref="VirtualTimeProvider.Tick(System.TimeSpan)"/>.
/// </remarks>
#pragma warning disable 1591
public sealed class VirtualTimer : IDisposable, ITimer
{
/// <summary>
/// This event is never reset, so SignalAndWait returns as soon as notifyObject is signalled.
/// </summary>
private static readonly ManualResetEvent AlwaysSignalled = new ManualResetEvent(initialState: true);
private readonly TimerCallback _callback;
private object _state;

private readonly VirtualTimeProvider _provider;
private MonotonicTimestamp _nextCallbackTime;
private TimeSpan _period;

public VirtualTimer(VirtualTimeProvider provider, TimerCallback callback)
	: this(provider, callback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan)
{
}

public VirtualTimer(VirtualTimeProvider provider, TimerCallback callback, object state, int dueTime,
						  int period)
	: this(provider, callback, state, TimeSpan.FromMilliseconds(dueTime), TimeSpan.FromMilliseconds(period))
{
}

public VirtualTimer(VirtualTimeProvider provider, TimerCallback callback, object state, TimeSpan dueTime,
						  TimeSpan period)
{
	_provider = provider ?? throw new ArgumentNullException(nameof(provider));
	_callback = callback ?? throw new ArgumentNullException(nameof(callback));
	_state = state;
	_period = period;

	// The provider's event holds a reference to this timer until Dispose unsubscribes it.
	provider.TimeChanged += ProviderOnTimeChanged;
	Change(dueTime, period);
}

/// <summary>
/// Gets whether the timer is disposed.
/// </summary>
public bool IsDisposed { get; private set; }

/// <inheritdoc />
public bool Change(int dueTime, int period)
{
	return Change(TimeSpan.FromMilliseconds(dueTime), TimeSpan.FromMilliseconds(period));
}

/// <inheritdoc />
public bool Change(TimeSpan dueTime, TimeSpan period)
{
	if (IsDisposed)
		throw new ObjectDisposedException("Attempting to change timer after it has been disposed");

	if (dueTime != Timeout.InfiniteTimeSpan && dueTime < TimeSpan.Zero)
		throw new ArgumentOutOfRangeException("Invalid dueTime");

	if (period != Timeout.InfiniteTimeSpan && period < TimeSpan.Zero)
		throw new Exception("Invalid period");

	_period = period;

	// An infinite due time parks the timer at MaxValue. A zero due time fires now and next fires
	// at now + period, or never if the period is infinite. Any other due time fires once the
	// timestamp reaches now + dueTime.
	_nextCallbackTime = dueTime == Timeout.InfiniteTimeSpan ? MonotonicTimestamp.MaxValue :
		dueTime == TimeSpan.Zero
			? _period == Timeout.InfiniteTimeSpan ? MonotonicTimestamp.MaxValue : _provider.Timestamp + _period
			: _provider.Timestamp + dueTime;

	// Runs synchronously on the caller's thread, including during construction.
	if (dueTime == TimeSpan.Zero)
		_callback(_state);

	return true;
}

/// <inheritdoc />
public bool Dispose(WaitHandle notifyObject)
{
	if (notifyObject == null)
		throw new ArgumentNullException("notifyObject");

	Dispose();
	// Dispose here is synchronous, so notifyObject is signalled immediately.
	return WaitHandle.SignalAndWait(notifyObject, AlwaysSignalled);
}

/// <inheritdoc />
public void Dispose()
{
	// Repeated Dispose calls do nothing.
	if (IsDisposed)
		return;

	_provider.TimeChanged -= ProviderOnTimeChanged;
	IsDisposed = true;
}

private void ProviderOnTimeChanged(object sender, VirtualTimeEventArgs e)
{
	var provider = sender as VirtualTimeProvider;
	if (provider == null)
	{
		return;
	}

	// Uses the event's timestamp, not Time, so only Tick can make a timer due. Setting Time
	// directly leaves the timestamp unchanged.
	var currentTime = e.Timestamp;

	// Not time yet...
	if (currentTime < _nextCallbackTime)
		return;

	// If just one callback or all future callbacks are disabled then disable future callbacks.
	if (_period == Timeout.InfiniteTimeSpan || _period == TimeSpan.Zero)
	{
		// A zero period is treated as one-shot, like System.Threading.Timer.
		_nextCallbackTime = MonotonicTimestamp.MaxValue;
	}
	else
	{
		// Skips the periods missed in one large tick, but the callback still runs once. With
		// period 100 ms, due at 1000 and an event at 1350, the delta is 350, which is 3 whole
		// periods. The next due time is 1000 + 100 + 300 = 1400.
		var deltaTime = currentTime - _nextCallbackTime;
		var ticks = Math.Max(deltaTime.Ticks / _period.Ticks, 0);
		var periodTicks = TimeSpan.FromTicks(_period.Ticks * ticks);
		_nextCallbackTime += _period + periodTicks;
	}

	// Runs synchronously inside the provider's TimeChanged raise.
	_callback(_state);
}
}
#pragma warning restore 1591
}
