using System;
using System.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Throttled invoker will restart the timer on every consequtive <see cref="Trigger(System.Action,int,TriggerMethod)"/> call,
/// while only one function delegate invocation will be made after the delay expires.
/// </summary>
#pragma warning disable 1591
public class ThrottledInvoker :
	DisposableBase,
	IThrottledInvoker
{
	private System.Action _toExecute;
	private readonly ITimerFactory _timerFactory;
	private volatile ITimer _timer;
	private object _timerToken;
	private readonly object _timerLock = new object();

	/// <remarks>
	///  Class is thread safe, hava one timer each
	/// </remarks>
	/// <param name="timerFactory"></param>
	public ThrottledInvoker(ITimerFactory timerFactory)
	{
		_timerFactory = timerFactory;
	}

	// ReSharper disable once ParameterHidesMember
	/// <inheritdoc />
	public void Trigger(Action toExecute, int delay, TriggerMethod method = TriggerMethod.Delay)
	{
		Trigger(toExecute, TimeSpan.FromMilliseconds(delay), method);
	}

	/// <inheritdoc />
	public void Trigger(Action toExecute, TimeSpan delay, TriggerMethod method = TriggerMethod.Delay)
	{
		if (toExecute == null)
			throw new ArgumentNullException("toExecute", "'toExecute' delegate should not be null");

		lock (_timerLock)
		{
			// The latest action always wins, even under IgnoreIfAlreadyTriggered, where only the
			// due time is kept.
			_toExecute = toExecute;
			// Delay replaces a pending timer, so a callback of the old one that already fired is
			// told apart by its token and dropped.
			if (_timer != null && method != TriggerMethod.Delay)
				return;
			DisposeTimer();
			TimerCallback callback = OnTrigger;
			_timerToken = new object();
			// A one-shot timer. OnTrigger clears it, so IsRunning turns false once the action has
			// been handed off.
			_timer = _timerFactory.Create(callback, _timerToken, delay, Timeout.InfiniteTimeSpan);
		}
	}

	/// <inheritdoc />
	public bool IsRunning
	{
		get { lock (_timerLock) return _timer != null; }
	}

	/// <inheritdoc />
	public void Reset()
	{
		DisposeTimer();
	}

	/// <inheritdoc />
	public bool TryStop()
	{
		lock (_timerLock)
		{
			if (_timer == null)
			{
				return false;
			}
			else
			{
				DisposeTimer();
				return true;
			}
		}
	}

	// ReSharper disable once RedundantOverriddenMember
	/// <inheritdoc />
	protected override void DisposeManagedResources()
	{
		DisposeTimer();
	}

	private void OnTrigger(object arg)
	{
		Action toExecute;
		lock (_timerLock)
		{
			// Returns here when Reset, TryStop or Dispose cleared the timer, or Trigger replaced
			// it, before this callback took the lock.
			if (_timer == null || arg != _timerToken)
				return;
			if (_toExecute == null)
				return;
			toExecute = _toExecute;
			// The timer is disposed under the lock before the action runs, so the action can call
			// Trigger and start a fresh timer.
			DisposeTimer();
		}
		// Runs after the lock is released, so a long action does not block Trigger, TryStop or
		// IsRunning on other threads.
		DoTrigger(toExecute);
	}

	/// <summary>
	/// Allows inheriting classes to overide the default behaviour and invoke the toExecute in a specialized way.
	/// </summary>
	/// <param name="toExecute">The action to execute.</param>
	protected virtual void DoTrigger(Action toExecute)
	{
		// Runs on the thread that fires the timer. With VirtualTimerFactory, that is the thread
		// advancing virtual time.
		toExecute();
	}

	private void DisposeTimer()
	{
		// Monitor locks are re-entrant, so TryStop can call this while already holding _timerLock.
		lock(_timerLock)
		{
			if (_timer == null)
				return;

			_timer.Dispose();
			_timer = null;
		}
	}
}
#pragma warning restore 1591
}
