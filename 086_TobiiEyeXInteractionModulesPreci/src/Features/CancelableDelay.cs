/*
 * Runs an action once, after a delay, by having a timer tick every cancelResolutionMs and checking
 * how much time has passed since Begin. The action runs on the first tick after the delay has
 * passed. Disposing the instance before that stops the timer, which cancels the action. Calling
 * Begin again resets the start time, so the delay restarts from that moment.
 */
using System;
using System.Threading;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    public sealed class CancelableDelay : IDisposable
    {
        readonly Action _execute;
        readonly int _delayTimeMs;
        readonly int _cancelResolutionMs;
        readonly Timer _timer;

        DateTimeOffset _start;

        bool _disposed;

        readonly object _sync = new object();

        public CancelableDelay(Action execute, int delayTimeMs, int cancelResolutionMs = 100)
        {
            _execute = execute;
            _delayTimeMs = delayTimeMs;
            _cancelResolutionMs = cancelResolutionMs;
            _timer = new Timer(Callback, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            // Repeat calls do nothing, so Callback may dispose before firing and the owner may
            // still call Dispose later.
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _timer.Dispose();
                _disposed = true;
            }
        }

        public void Begin()
        {
            _start = DateTimeOffset.UtcNow;
            // Ticks repeatedly rather than once, so the delay is only as precise as the tick
            // interval. For example, with a delay of 250 and a resolution of 100, the action runs
            // at the tick near 300 ms.
            _timer.Change(_cancelResolutionMs, _cancelResolutionMs);
        }

        void Callback(object state = null)
        {
            if ((DateTimeOffset.UtcNow - _start).TotalMilliseconds > _delayTimeMs)
            {
                lock (_sync)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    // Dispose re-enters the lock this method already holds, which a monitor
                    // allows. A concurrent tick that also passed the time check then reaches the
                    // _disposed check and returns, so the action runs only once.
                    Dispose();
                }

                // Called outside the lock, so the action itself can call Dispose.
                _execute();
            }
        }
    }
}
