/*
 * Runs an action once after a delay that can be cancelled. Begin records a start time and starts a
 * timer that ticks every retry interval. Each tick checks under a lock whether disposal has
 * happened or the delay has not yet passed. Once the delay is exceeded, the tick stops the timer
 * and runs the action outside the lock. Calling Begin again restarts the delay.
 */
namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Utils
{
    using System;
    using System.Threading;

    using Tobii.Tech.NETCommon.ClrExtensions;

    public sealed class CancellableDelayedInvoker : DisposableBaseWithoutFinalizer
    {
        private readonly Action _execute;
        private readonly int _delayIntervalMs;
        private readonly int _retryIntervalMs;
        private readonly Timer _timer;
        private readonly object _timerLock = new object();
        private DateTimeOffset _start;

        public CancellableDelayedInvoker(Action execute, int delayIntervalMs, int retryIntervalMs = 100)
        {
            _execute = execute;
            _delayIntervalMs = delayIntervalMs;
            _retryIntervalMs = retryIntervalMs;
            _timer = new Timer(Callback, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Begin()
        {
            _start = DateTimeOffset.UtcNow;
            _timer.Change(_retryIntervalMs, _retryIntervalMs);
        }

        public void Cancel()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        protected override void DisposeManagedResources()
        {
            lock (_timerLock)
            {
                Cancel();
                _timer.Dispose();
            }
        }

        private void Callback(object state = null)
        {
            lock (_timerLock)
            {
                if (IsDisposed)
                    return;
                // For example, with a delay of 300 and a retry of 100, ticks near 100, 200 and 300
                // ms return here, and the action runs at the first tick past 300 ms.
                if ((DateTimeOffset.UtcNow - _start).TotalMilliseconds <= _delayIntervalMs)
                    return;
                Cancel();
            }
            _execute();
        }
    }
}
