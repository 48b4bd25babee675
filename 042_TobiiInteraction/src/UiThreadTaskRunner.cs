/*
 * Runs actions on the UI thread by starting tasks on a scheduler captured from the UI thread's
 * synchronization context, and reports completion, failure or cancellation through a separate
 * TaskCompletionSource.
 */
namespace Tobii.Interaction {
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	class UiThreadTaskRunner {
		readonly Action<Action> _invokeOnUiThread;
		readonly Lazy<TaskScheduler> _uiThreadTaskScheduler;

		public UiThreadTaskRunner(Action<Action> invokeOnUiThread) {
			// PublicationOnly lets concurrent first calls each build a scheduler and keeps one of
			// them; a failed build is not cached, so the next Run tries again.
			_uiThreadTaskScheduler = new Lazy<TaskScheduler>(
				GetUiThreadTaskScheduler,
				LazyThreadSafetyMode.PublicationOnly);
			_invokeOnUiThread = invokeOnUiThread;
		}

		/// <summary>
		/// Exceptions thrown by the action itself are forwarded to the returned task, as is a
		/// failure to start the task.
		/// </summary>
		public Task Run(Action action, CancellationToken cancellationToken) {
			var completionSource = new TaskCompletionSource<object>();
			try {
				var task = new Task(() => {
					try {
						action();
						completionSource.SetResult(null);
					} catch (Exception actionException) {
						completionSource.SetException(actionException);
					}
				}, cancellationToken);
				task.Start(_uiThreadTaskScheduler.Value);
				task.ContinueWith(
					t => completionSource.TrySetCanceled(),
					TaskContinuationOptions.OnlyOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
			} catch (Exception exception) {
				completionSource.SetException(exception);
			}
			return completionSource.Task;
		}

		TaskScheduler GetUiThreadTaskScheduler() {
			TaskScheduler uiThreadScheduler = null;
			// The local is read as soon as the callback returns, so it is set only if the delegate
			// ran synchronously on the UI thread.
			_invokeOnUiThread(() => {
				uiThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext();
			});
			return uiThreadScheduler;
		}
	}
}
