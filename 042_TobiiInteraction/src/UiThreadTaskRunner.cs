namespace Tobii.Interaction {
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	class UiThreadTaskRunner {
		readonly Action<Action> _invokeOnUiThread;
		readonly Lazy<TaskScheduler> _uiThreadTaskScheduler;

		public UiThreadTaskRunner(Action<Action> invokeOnUiThread) {
			// The scheduler is captured on first use, not at construction; PublicationOnly lets
			// concurrent first callers each build one while only one result is kept.
			_uiThreadTaskScheduler = new Lazy<TaskScheduler>(
				GetUiThreadTaskScheduler,
				LazyThreadSafetyMode.PublicationOnly);
			_invokeOnUiThread = invokeOnUiThread;
		}

		/// <summary>
		/// Exceptions thrown by the action itself are not forwarded to the returned task; only a
		/// failure to start the task is.
		/// </summary>
		public Task Run(Action action, CancellationToken cancellationToken) {
			var completionSource = new TaskCompletionSource<object>();
			try {
				var task = new Task(() => {
					action();
					completionSource.SetResult(null);
				}, cancellationToken);
				task.Start(_uiThreadTaskScheduler.Value);
			} catch (Exception exception) {
				completionSource.SetException(exception);
			}
			return completionSource.Task;
		}

		TaskScheduler GetUiThreadTaskScheduler() {
			TaskScheduler uiThreadScheduler = null;
			// The delegate is expected to run synchronously on the UI thread, so the scheduler is
			// captured from that thread's synchronization context before this returns.
			_invokeOnUiThread(() => {
				uiThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext();
			});
			return uiThreadScheduler;
		}
	}
}
