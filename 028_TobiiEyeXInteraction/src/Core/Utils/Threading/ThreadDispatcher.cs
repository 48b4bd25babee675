/*
 * Runs queued actions one at a time on a single background thread and reports each completion
 * through a Task. Invoke enqueues under _lock and pulses the worker. ThreadRun dequeues under the
 * same lock but runs the action outside it, so callers can keep enqueuing while an action runs.
 * IsBusy is raised on each enqueue and cleared after an action if the queue is then empty.
 * Disposing pulses the worker and joins it.
 */
namespace Tobii.EyeX.Interaction.Core.Utils.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Tobii.Tech.NETCommon.ClrExtensions;

    public class ThreadDispatcher : DisposableBaseWithoutFinalizer, IThreadDispatcher
    {
        /// <summary>
        /// Wrapped actions are kept in FIFO order, and Invoke and ThreadRun touch this queue only
        /// while holding _lock.
        /// </summary>
        private readonly Queue<Action> _tasks;
        private readonly Thread _thread;
        private readonly object _lock;

        public ThreadDispatcher(ApartmentState apartmentState = ApartmentState.MTA)
        {
            _tasks = new Queue<Action>();
            _lock = new object();
            _thread = new Thread(ThreadRun);
            _thread.SetApartmentState(apartmentState);
            _thread.Name = $"{apartmentState} Dispatcher";
            _thread.IsBackground = true;
            _thread.Start();
        }

        public bool IsBusy { get; private set; }

        public int TasksInQueue
        {
            get { return _tasks.Count; }
        }

        public int ManagedThreadId
        {
            get
            {
                return _thread.ManagedThreadId;
            }
        }

        public Task Invoke(Action action)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ThreadDispatcher");
            }

            var tcs = new TaskCompletionSource<object>();
            lock (_lock)
            {
                _tasks.Enqueue(() =>
                    {
                        try
                        {
                            action();
                            // Completion is posted to the thread pool so that continuations on the
                            // returned task do not run inline on the dispatcher thread and hold up
                            // the queue.
                            Task.Run(() => tcs.SetResult(null));
                        }
                        catch (Exception e)
                        {
                            Task.Run(() => tcs.SetException(e));
                        }
                        finally
                        {
                            lock (_lock)
                            {
                                // IsBusy is cleared only when no further action is waiting, which
                                // lets the pool treat this dispatcher as idle.
                                if (_tasks.Count == 0)
                                {
                                    IsBusy = false;
                                }
                            }
                        }
                    });

                IsBusy = true;
                Monitor.Pulse(_lock);
            }
            return tcs.Task;
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            lock (_lock)
            {
                // Wakes a worker blocked in Monitor.Wait so it re-checks IsDisposed before the
                // Join below.
                Monitor.Pulse(_lock);
            }
            _thread.Join();
        }

        private void ThreadRun()
        {
            while (!IsDisposed)
            {
                Action task = null;
                lock (_lock)
                {
                    if (_tasks.Count > 0)
                    {
                        task = _tasks.Dequeue();
                    }
                    else if (!IsDisposed)
                    {
                        Monitor.Wait(_lock);
                    }
                }

                task?.Invoke();
            }
        }
    }
}
