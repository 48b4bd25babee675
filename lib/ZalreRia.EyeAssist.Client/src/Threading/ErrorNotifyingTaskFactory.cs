namespace ZalreRia.EyeAssist.Client.Threading
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs work on the thread pool and reports, through <see cref="Error"/>, the exception of any that
    /// fails (sender: the failed task), so that failures are not lost with the task.
    /// </summary>
    public sealed class ErrorNotifyingTaskFactory
    {
        private static readonly ErrorNotifyingTaskFactory _instance = new ErrorNotifyingTaskFactory();

        private ErrorNotifyingTaskFactory()
        {
        }

        public static ErrorNotifyingTaskFactory Instance
        {
            get { return _instance; }
        }

        public event EventHandler<TaskErrorEventArgs> Error;

        public Task Start(Action action)
        {
            var task = Task.Factory.StartNew(action);
            task.ContinueWith(
                failed =>
                {
                    var handler = Error;
                    if (handler != null)
                    {
                        handler(failed, new TaskErrorEventArgs(failed.Exception.InnerExceptions.Count == 1 ? failed.Exception.InnerException : failed.Exception));
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }
    }

    public class TaskErrorEventArgs : EventArgs
    {
        public TaskErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
