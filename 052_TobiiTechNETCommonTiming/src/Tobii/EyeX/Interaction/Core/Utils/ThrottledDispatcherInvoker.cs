/*
 * Throttles actions onto a WPF Dispatcher. Each Trigger stores the latest action and, for Delay or
 * when no timer is pending, replaces the pending one-shot System.Threading.Timer with a new one
 * tagged by a fresh token. The timer fires on a pool thread, and OnTrigger marshals back with
 * Dispatcher.Invoke, where the token check discards callbacks from timers that were replaced,
 * reset or stopped. The fields use no lock.
 */
using System;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Utils
{
#pragma warning disable 1591
	public sealed class ThrottledDispatcherInvoker : DisposableBase, IThrottledDispatcherInvoker
	{
		private Action _toExecute;
		private System.Threading.Timer _timer;
		private object _timerToken;

		public ThrottledDispatcherInvoker(Dispatcher dispatcher)
		{
			Dispatcher = dispatcher;
		}

		public Dispatcher Dispatcher { get; set; }

		public bool IsRunning
		{
			get
			{
				DebugExtensions.AssertOnDispatcher(Dispatcher);
				return _timer != null;
			}
		}

		public void Trigger(Action toExecute, int delay, TriggerMethod method = TriggerMethod.Delay)
		{
			Trigger(toExecute, TimeSpan.FromMilliseconds(delay), method);
		}

		public void Trigger(Action toExecute, TimeSpan delay, TriggerMethod method = TriggerMethod.Delay)
		{
			DebugExtensions.AssertOnDispatcher(Dispatcher);

			if (toExecute == null)
			{
				throw new ArgumentNullException(nameof(toExecute), "'toExecute' delegate should not be null");
			}
			_toExecute = toExecute;
			// With IgnoreIfAlreadyTriggered and a pending timer, only the action is swapped and
			// the first deadline stands. For example, triggers at 0 and 80 ms with a 100 ms delay
			// run the second action at 100 ms.
			if (_timer != null && method != TriggerMethod.Delay)
			{
				return;
			}
			DisposeTimer();
			var token = new object();
			_timerToken = token;
			var callback = new System.Threading.TimerCallback(OnTrigger);
			_timer = new System.Threading.Timer(callback, token, delay, System.Threading.Timeout.InfiniteTimeSpan);
		}

		public void Reset()
		{
			DebugExtensions.AssertOnDispatcher(Dispatcher);
			DisposeTimer();
		}

		public bool TryStop()
		{
			DebugExtensions.AssertOnDispatcher(Dispatcher);

			if (_timer == null)
			{
				return false;
			}
			DisposeTimer();
			return true;
		}

		protected override void DisposeManagedResources()
		{
			DisposeTimer();
		}

		private void OnTrigger(object arg)
		{
			// Invoke blocks the pool thread until the dispatcher has run the delegate.
			Dispatcher.Invoke(
				(Action) delegate
				{
					if (_timer == null || !ReferenceEquals(_timerToken, arg))
					{
						return;
					}
					// The timer is cleared before the action runs, so an action that calls Trigger
					// starts a fresh timer that is not then disposed.
					DisposeTimer();
					_toExecute?.Invoke();
				});
		}

		private void DisposeTimer()
		{
			_timer?.Dispose();
			_timer = null;
		}
	}
}
#pragma warning restore 1591
