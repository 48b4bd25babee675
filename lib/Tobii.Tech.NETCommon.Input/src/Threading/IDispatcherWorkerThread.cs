using System;
using System.Windows.Threading;

namespace Tobii.Tech.NETCommon.Input.Threading
{
    /// <summary>
    /// A background thread running a dispatcher, which pumps window messages and runs queued work.
    /// </summary>
    public interface IDispatcherWorkerThread : IDisposable
    {
        Dispatcher Dispatcher { get; }

        /// <summary>
        /// Runs the action on the thread and waits for it.
        /// </summary>
        void Invoke(Action action);

        /// <summary>
        /// Queues the action on the thread and returns at once.
        /// </summary>
        void InvokeAsync(Action action);
    }
}
