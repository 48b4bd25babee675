using System;
using System.Threading;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Tech.NETCommon.Input.Threading
{
    public sealed class DispatcherWorkerThread : DisposableBase, IDispatcherWorkerThread
    {
        private readonly Thread _thread;

        /// <param name="name">The thread's name.</param>
        /// <param name="unhandledExceptionHandler">
        /// Receives exceptions the queued work throws; they are then handled and the thread goes on.
        /// Without one, such an exception ends the process.
        /// </param>
        public DispatcherWorkerThread(string name, Action<Exception> unhandledExceptionHandler = null)
        {
            using (var started = new ManualResetEventSlim())
            {
                _thread = new Thread(() =>
                {
                    Dispatcher = Dispatcher.CurrentDispatcher;
                    if (unhandledExceptionHandler != null)
                    {
                        Dispatcher.UnhandledException += (s, e) =>
                        {
                            unhandledExceptionHandler(e.Exception);
                            e.Handled = true;
                        };
                    }

                    started.Set();
                    Dispatcher.Run();
                })
                {
                    Name = name,
                    IsBackground = true
                };
                // Hooks and message windows want a single-threaded apartment.
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
                started.Wait();
            }
        }

        public Dispatcher Dispatcher { get; private set; }

        public void Invoke(Action action)
        {
            Dispatcher.Invoke(action);
        }

        public void InvokeAsync(Action action)
        {
            Dispatcher.InvokeAsync(action);
        }

        protected override void DisposeManagedResources()
        {
            Dispatcher.InvokeShutdown();
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }

            base.DisposeManagedResources();
        }
    }
}
