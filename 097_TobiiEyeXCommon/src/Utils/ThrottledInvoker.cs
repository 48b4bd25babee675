using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Utils
{
    /// <summary>
    /// This class provides a mechanism to throttle and delegate an action to be invoked on a per-key basis. 
    /// Note that it ensures the action to be invoked exactly once per key, which is fundamentally different from the Throttle operators provided in Rx.
    /// </summary>
    /// <typeparam name="T">The key type.</typeparam>
    public sealed class ThrottledInvoker<T> : DisposableBase
    {
        readonly Action<T> _toExecute;
        readonly int _delay;
        readonly Dictionary<T, Timer> _timers = new Dictionary<T, Timer>();

        /// <summary>
        /// Creates an instance of the ThrottledInvoker class.
        /// </summary>
        /// <param name="toExecute">The action to execute per-key.</param>
        /// <param name="delay">The initial delay, in millisecond, before the action is invoked, if not explicitly specified when invoking the Trigger method.</param>
        public ThrottledInvoker(Action<T> toExecute, int delay = 300)
        {
            _toExecute = toExecute;
            _delay = delay;
        }

        /// <summary>
        /// Runs on a thread-pool thread. The key is removed before the action runs, so a Trigger
        /// for the same key during the action creates a new timer and a new invocation.
        /// </summary>
        void OnTrigger(object arg)
        {
            var typedArg = ((T)arg);
            lock(_timers)
            {
                // Reset, ResetAll or Dispose may have removed the entry already.
                if(!_timers.ContainsKey(typedArg)) return;
                var timer = _timers[typedArg];
                _timers.Remove(typedArg);
                timer.Dispose();
            }
            _toExecute(typedArg);
        }

        /// <summary>
        /// Triggers a delegate to invoke, asynchronously.
        /// </summary>
        /// <param name="key">The key whose associated action to invoke.</param>
        /// <param name="method">The triggering method. Delay mode only invokes the action after an idle period (see the "delay" parameter), whereas Immediate guarantees the invokation if the value is different from the last value (throttling).</param>
        /// <param name="delay">An optional delay overriding the default, in milli-seconds.</param>
#pragma warning disable 1591
        public void Trigger(T key, TriggerMethod method = TriggerMethod.Delay, int? delay = null)
#pragma warning restore 1591
        {
            if(null == delay) delay = _delay;
            lock(_timers)
            {
                // An entry exists while a timer is pending or its action runs. Delay pushes the
                // deadline back; Immediate keeps the original deadline, so repeated triggers cause
                // a single call.
                if(_timers.ContainsKey(key))
                {
                    if(method == TriggerMethod.Delay) _timers[key].Change(delay.Value, Timeout.Infinite);
                    return;
                }
                // The key is passed as the timer state so one shared callback can serve every key.
                var timer = new Timer(OnTrigger, key, delay.Value, Timeout.Infinite);
                _timers.Add(key, timer);
            }
        }

        /// <summary>
        /// Resets the internal timer state.
        /// </summary>
        /// <param name="arg">The key whose associated action must be reset..</param>
        public void Reset(T arg)
        {
            lock(_timers)
            {
                // Disposes the timer and removes the entry, so a later Trigger for this key
                // creates a new timer.
                if(_timers.ContainsKey(arg)) { _timers[arg].Dispose(); _timers.Remove(arg); }
            }
        }

        /// <summary>
        /// Resets all pending actions.
        /// </summary>
        public void ResetAll()
        {
            lock(_timers)
            {
                foreach(var timer in _timers.Values) timer.Dispose();
                _timers.Clear();
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
#pragma warning disable 1591
        protected override void DisposeManagedResources()
#pragma warning restore 1591
        {
            ResetAll();
        }
    }

    /// <summary>
    /// Provides a mechanism to throttle and delegate an action to be invoked.
    /// Note that it ensures the action to be invoked exactly once. 
    /// If instantiated with a Dispatcher, the action is invoked on the provided dispatcher thread
    /// </summary>
    public sealed class ThrottledInvoker : DisposableBase, IThrottledInvoker
    {
        Action _toExecute;
        readonly Dispatcher _dispatcher;
        readonly int _delay;
        Timer _timer;
        object _timerToken;
        readonly object _timerLock = new object();

        /// <summary>
        /// Creates an instance of the ThrottledInvoker class.
        /// </summary>
        /// <param name="delay">The initial delay, in millisecond, before the action is invoked, if not explicitly specified when invoking the Trigger method.</param>
        /// <param name="dispatcher">A dispatcher if the action must be invoked on a particult thread.</param>
        public ThrottledInvoker(int delay = 300, Dispatcher dispatcher = null)
        {
            _delay = delay;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// A callback can arrive after the timer was replaced or disposed; the token check drops it.
        /// </summary>
        void OnTrigger(object arg)
        {
            Action toExecute;
            lock(_timerLock)
            {
                if(_timer == null || arg != _timerToken) return;
                toExecute = _toExecute;
                DisposeTimer(); //a call to "OnTrigger" can occur a second time. This is probably because when the Change method is invoked on the timer, it can happen that the callback is made while the change method call returned, or that the call gets queued and happens before the Change method effectively "Changes" the tiemr (usually with the '_timer.Change(int, Timeout.Infinite)' when throttling). In that case, the IsRunning becomes false, even if an invocation gets queued and cannot be discarded. To prevent this reset issue, we need to dispose of the timer after a trigger occured.
            }
            if(toExecute == null) return;
            // Dispatcher.Invoke blocks this pool thread until the action finishes on the
            // dispatcher thread.
            if(_dispatcher != null) _dispatcher.Invoke(toExecute); else toExecute();
        }

        /// <summary>
        /// Triggers a delegate to invoke, asynchronously.
        /// </summary>
        /// <param name="toExecute">The action to execute per-key.</param>
        /// <param name="method">The triggering method. Delay mode only invokes the action after an idle period (see the "delay" parameter), whereas Immediate guarantees the invokation if the value is different from the last value (throttling).</param>
        /// <param name="delay">An optional delay overriding the default, in milli-seconds.</param>
#pragma warning disable 1591
        public void Trigger(Action toExecute, TriggerMethod method = TriggerMethod.Delay, int? delay = null)
#pragma warning restore 1591
        {
            lock(_timerLock)
            {
                if(null == delay) delay = _delay;
                // The latest action always wins, even when the pending deadline is kept; the timer
                // runs whatever action is stored when it fires.
                _toExecute = toExecute;
                // Immediate leaves the running timer unchanged, so the call happens at most once per
                // pending period; Delay replaces it, so a callback of the old one is dropped.
                if(_timer != null && method != TriggerMethod.Delay) return;
                DisposeTimer();

                _timerToken = new object();
                 _timer = new Timer(OnTrigger, _timerToken, delay.Value, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the invoker has pending actions to invoke.
        /// </summary>
        public bool IsRunning => _timer != null;

        /// <summary>
        /// Resets the internal timer state, i.e. stops the pending action to execute.
        /// </summary>
#pragma warning disable 1591
        public void Reset()
#pragma warning restore 1591
        {
            // Unlocked fast path; DisposeTimer rechecks under the lock.
            if(_timer == null) return;
            DisposeTimer();
        }

        private void DisposeTimer()
        {
            lock(_timerLock)
            {
                // Also reached from OnTrigger, Reset and Dispose, so a second disposal returns
                // here.
                if(_timer == null) return;
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
#pragma warning disable 1591
        protected override void DisposeManagedResources()
#pragma warning restore 1591
        {
            DisposeTimer();
        }
    }
}
