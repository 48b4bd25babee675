/*
 * One-shot delayed callback built on a single threading timer. Each RequestNotification arms the
 * timer once, replaces the stored action, and restarts the countdown. When the timer fires, it is
 * disposed and cleared under the lock before the action runs, so the next request creates a fresh
 * timer.
 */
using System;
using System.Threading;

namespace Tobii.EyeX.EyeTracking
{
    internal sealed class TimerRetryNotifier : IRetryNotifier
    {
        private readonly int _timeoutMillis;
        /// <summary>
        /// Null when idle. It is created lazily on request and cleared by StopTimer.
        /// </summary>
        private Timer _timer;
        private Action _action;

        private readonly object _lock = new object();

        public TimerRetryNotifier(int timeoutMillis)
        {
            _timeoutMillis = timeoutMillis;
        }

        public void Dispose()
        {
            StopTimer();
        }

        public void RequestNotification(Action retryAttemptIsDue, Action errorAction = null)
        {
            lock (_lock)
            {
                // One-time timer
                if (_timer == null)
                {
                    _timer = new Timer(OnTimerTick);
                }
                // An Infinite period means a single firing. Re-arming restarts the countdown: with
                // 5000 ms, requests at 0 and 3000 ms fire at about 8000 ms.
                _timer.Change(_timeoutMillis, Timeout.Infinite);

                _action = retryAttemptIsDue;
            }
        }

        private void StopTimer()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void OnTimerTick(object state)
        {
            // Stopping first lets the action call RequestNotification again to schedule the next
            // retry.
            StopTimer();
            _action();
        }
    }
}
