/*
 * Wraps the WPF DispatcherTimer behind IDispatcherTimer so callers depend on an interface; the
 * factory creates a new timer tied to the dispatcher of the thread that calls CreateTimer.
 */
using System;
using System.Windows.Threading;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    public class DispatcherTimerFactory : IDispatcherTimerFactory
    {
        public IDispatcherTimer CreateTimer()
        {
            return new DispatcherTimer(new System.Windows.Threading.DispatcherTimer());
        }
    }

    public class DispatcherTimer : IDispatcherTimer
    {
        private System.Windows.Threading.DispatcherTimer _timer;

        /// <summary>
        /// Forwards subscriptions straight to the wrapped timer, so handlers run on that timer's
        /// dispatcher thread.
        /// </summary>
        public event EventHandler Tick
        {
            add => _timer.Tick += value;
            remove => _timer.Tick -= value;
        }

        public TimeSpan Interval { get => _timer.Interval; set => _timer.Interval = value; }
        public System.Windows.Threading.Dispatcher Dispatcher => _timer.Dispatcher;

        public DispatcherTimer(System.Windows.Threading.DispatcherTimer timer)
        {
            _timer = timer;
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }
    }
}
