/*
 * Lock-guarded counterpart to the dispatcher invoker. Timers come from an injected ITimerFactory,
 * and one lock covers the timer and the pending action. The callback copies the action and
 * disposes the timer under that lock, then calls the overridable DoTrigger outside it, on the
 * timer's callback thread. Because of that order, the action can trigger again without holding the
 * lock.
 */
using System;
using System.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class ThrottledInvoker : DisposableBase, IThrottledInvoker
    {
        public void Trigger(Action toExecute, int delay, TriggerMethod method = TriggerMethod.Delay)
        {
            Trigger(toExecute, TimeSpan.FromMilliseconds(delay), method);
        }

        public void Trigger(Action toExecute, TimeSpan delay, TriggerMethod method = TriggerMethod.Delay)
        {
            if (toExecute == null)
            {
                throw new ArgumentNullException("toExecute", "'toExecute' delegate should not be null");
            }

            lock (_timerLock)
            {
                _toExecute = toExecute;

                if (_timer != null)
                {
                    if (method == TriggerMethod.Delay)
                    {
                        // Same rule as the dispatcher version: Delay restarts the wait, while the
                        // other method keeps the existing due time.
                        _timer.Change(delay, Timeout.InfiniteTimeSpan);
                    }
                    return;
                }

                TimerCallback timerCallback = OnTrigger;
                _timer = _timerFactory.Create(timerCallback, null, delay, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// This reads the volatile field without the lock, so the answer can be stale by the time
        /// the caller acts on it.
        /// </summary>
        public bool IsRunning => _timer != null;

        public void Reset()
        {
            DisposeTimer();
        }

        public bool TryStop()
        {
            lock (_timerLock)
            {
                if (_timer == null)
                {
                    return false;
                }

                DisposeTimer();

                return true;
            }
        }

        private void OnTrigger(object arg)
        {
            Action toExecute;
            lock (_timerLock)
            {
                // A null timer means TryStop, Reset or Dispose took the lock after the timer
                // fired, so this late callback does nothing.
                if (_timer == null)
                {
                    return;
                }

                if (_toExecute == null)
                {
                    return;
                }

                toExecute = _toExecute;
                DisposeTimer();
            }

            // The action runs outside the lock, so a long-running action does not block Trigger,
            // and a Trigger made inside the action starts a new timer.
            DoTrigger(toExecute);
        }

        /// <summary>
        /// The base runs the action inline on the timer's callback thread; subclasses can override
        /// this to change how it runs.
        /// </summary>
        protected virtual void DoTrigger(Action toExecute)
        {
            toExecute();
        }

        private void DisposeTimer()
        {
            // Monitor locks are reentrant, so TryStop and OnTrigger can call this while already
            // holding _timerLock.
            lock (_timerLock)
            {
                if (_timer == null)
                {
                    return;
                }

                _timer.Dispose();
                _timer = null;
            }
        }

        protected override void DisposeManagedResources()
        {
            DisposeTimer();
        }

        public ThrottledInvoker(ITimerFactory timerFactory)
        {
            _timerFactory = timerFactory;
        }

        private Action _toExecute;
        private readonly ITimerFactory _timerFactory;
        private volatile ITimer _timer;
        private readonly object _timerLock = new object();        
    }    
}
