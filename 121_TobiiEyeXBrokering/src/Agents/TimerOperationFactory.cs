/*
 * Runs an action once after a delay on a non-repeating System.Timers.Timer, whose Elapsed handler
 * runs on a thread-pool thread. It returns an Operation that reports whether the action was
 * canceled or finished. The TrySet calls let whichever of Cancel or completion comes first fix the
 * outcome.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

namespace Tobii.EyeX.Brokering.Agents
{
	public class TimerOperationFactory
	{
		public class Operation
		{
			private readonly TaskCompletionSource<object> _completionSource;
			private readonly Timer _timer;

			public Operation(TaskCompletionSource<object> completionSource, Timer timer)
			{
				_completionSource = completionSource;
				_timer = timer;
			}

			public bool IsCanceled => _completionSource.Task.IsCanceled;

			public bool IsCompleted => _completionSource.Task.IsCompleted;

			public void Cancel()
			{
				_timer.Stop();
				_completionSource.TrySetCanceled();
			}
		}

		public static Operation Start(Action action, int countdownMs)
		{
			var completionSource = new TaskCompletionSource<object>();
			var timer = new Timer(countdownMs);
			timer.AutoReset = false;

			timer.Elapsed += (_, __) =>
			{
				action();
				// The timer does not auto-reset, so the action runs only once even if it throws.
				timer.Stop();

				completionSource.TrySetResult(true);
			};

			timer.Start();

			return new Operation(completionSource, timer);
		}
	}

}
