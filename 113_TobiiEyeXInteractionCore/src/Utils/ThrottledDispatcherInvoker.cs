/*
 * Debounces actions onto a WPF Dispatcher. Trigger starts a one-shot threading timer, and its
 * pool-thread callback marshals back with Dispatcher.Invoke, disposes the timer, then runs the
 * latest action. No lock guards the fields, so consistency depends on every access to _timer and
 * _toExecute happening on the dispatcher thread; callers of Trigger, Reset, TryStop and IsRunning
 * must be on that thread too.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Core.Extensions;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public sealed class ThrottledDispatcherInvoker : DisposableBase, IThrottledDispatcherInvoker
    {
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
                throw new ArgumentNullException("toExecute", "'toExecute' delegate should not be null");
            }

            // The action is replaced even while a timer is pending, so under either TriggerMethod
            // the latest action is the one that runs.
            _toExecute = toExecute;

            if (_timer != null)
            {
                // Delay restarts the countdown from now, while IgnoreIfAlreadyTriggered keeps the
                // first due time. Example: with a 100 ms delay, triggers at 0 ms and 80 ms run
                // once at 180 ms under Delay and at 100 ms otherwise.
                if (method == TriggerMethod.Delay)
                {
                    _timer.Change(delay, Timeout.InfiniteTimeSpan);
                }
                return;
            }

            var timerCallback = new TimerCallback(OnTrigger);
            // An infinite period makes the timer fire only once.
            _timer = new Timer(timerCallback, null, delay, Timeout.InfiniteTimeSpan);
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

        private void OnTrigger(object arg)
        {
            // Invoke blocks the pool thread until the dispatcher has run this body.
            Dispatcher.Invoke(() =>
                                  {
                                      // A Reset or TryStop that ran after the timer fired, but
                                      // before this body was dispatched, has cleared _timer, so
                                      // the action is skipped.
                                      if (_timer == null)
                                      {
                                          return;
                                      }

                                      // The timer is disposed before the action runs, so the
                                      // action can call Trigger and start a fresh timer.
                                      DisposeTimer();

                                      _toExecute?.Invoke();
                                  });
        }

        private void DisposeTimer()
        {
            var timer = _timer;
            if (timer == null)
            {
                return;
            }

            timer.Dispose();
            _timer = null;
        }

        protected override void DisposeManagedResources()
        {
            DisposeTimer();
        }

        private Action _toExecute;
        private Timer _timer;
    }
}
