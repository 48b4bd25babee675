using System;
using System.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Configuration.Common.Utils
{
    /// <summary>
    ///     Provides inter-process instance management for a process.
    /// </summary>
    public class SingleInstanceGuard : DisposableBase
    {
        private readonly string _appInstanceGuid;
        private InterProcessSignaller.EventHandler _singleInstanceEventHandler;
        private Thread _listenForInterProcessSignalsThread;
        private bool _stopListeningForInterProcessSignals;

        /// <summary>
        ///     Constructor
        /// </summary>
        public SingleInstanceGuard(string appInstanceGuid)
        {
            _appInstanceGuid = appInstanceGuid;
        }

        /// <summary>
        ///     Event that fires when an existing process has signalled that another instance was launched.
        /// </summary>
        public event EventHandler ExistingInstanceWasSignaledFromAnotherProcess;
        
        /// <summary>
        ///     Create a new instance if no other exists.
        /// </summary>
        /// <returns>True if this is the first instance; otherwise false.</returns>
        public bool TryRegisterNewInstance()
        {
            // Both paths below leave the handler non-null, so a second call always lands here.
            if (_singleInstanceEventHandler != null)
            {
                throw new InvalidOperationException("TryRegisterNewInstance may only be called once on a SingleInstanceGuard.");
            }

            // Initialize our inter process event handler (also serves as single-instance guard)
            var isFirstInstance = !InterProcessSignaller.OpenEventHandler(_appInstanceGuid, out _singleInstanceEventHandler, false);

            // The handler must exist before the thread starts, because the thread waits on it
            // right away.
            if (isFirstInstance)
            {
                _singleInstanceEventHandler = InterProcessSignaller.CreateEventHandler(_appInstanceGuid);

                // A background thread, so it never keeps the process alive.
                _listenForInterProcessSignalsThread = new Thread(ListenForInterProcessSignalsThreadProc)
                {
                    IsBackground = true
                };
                _listenForInterProcessSignalsThread.Start();
            }

            return isFirstInstance;
        }

        /// <summary>
        ///     Signal a running process that another instance wants to be opened.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            if (!disposeManaged)
            {
                return;
            }
            
            // Nothing to release or signal if TryRegisterNewInstance was never called.
            if (_singleInstanceEventHandler == null)
            {
                return;
            }

            _stopListeningForInterProcessSignals = true;
            // In the first instance this wakes the listener so it can see the stop flag. In a
            // later instance the thread is null, and this Set is what signals the running process.
            _singleInstanceEventHandler.Set();
            _listenForInterProcessSignalsThread?.Join();
            // Disposed only after Join, so the listener never waits on a disposed handler.
            _singleInstanceEventHandler.Dispose();
        }

        /// <summary>
        ///     Thread procedure for inter process message thread
        /// </summary>
        private void ListenForInterProcessSignalsThreadProc()
        {
            while (!_stopListeningForInterProcessSignals)
            {
                // Waits with no timeout; only a Set from either process ends the wait.
                _singleInstanceEventHandler.Wait(-1);
                if (_stopListeningForInterProcessSignals)
                {
                    break;
                }
                OnExistingInstanceWasSignaledFromAnotherProcess();
            }
        }

        /// <summary>
        ///     Signal subscribers that another instance was signalled that wants to be opened.
        /// </summary>
        private void OnExistingInstanceWasSignaledFromAnotherProcess()
        {
            // Raised on the listener thread, so handlers that touch the UI must marshal to the
            // dispatcher.
            ExistingInstanceWasSignaledFromAnotherProcess?.Invoke(this, EventArgs.Empty);
        }
    }
}
