/*
 * Creates ITimer instances backed by System.Threading.Timer. Each one is wrapped in a private
 * adapter that passes Change and both Dispose overloads straight to the wrapped timer and returns
 * its results. Each factory exposes its own DefaultTimeProvider as its time source.
 */
using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
    /// <summary>
    /// Default implementation of ITImer that wraps the System.Threading.Timer
    /// class.
    /// </summary>
    public sealed class DefaultTimerFactory : ITimerFactory
    {
        /// <inheritdoc />
        public DefaultTimerFactory()
        {
            // Creating the first DefaultTimeProvider runs its static constructor, which subscribes
            // to SystemEvents.TimeChanged so culture and time zone caches are cleared on clock
            // shifts.
            TimeProvider = new DefaultTimeProvider();
        }

        /// <inheritdoc />
        public ITimeProvider TimeProvider { get; }

        /// <inheritdoc />
        public ITimer Create(TimerCallback callback)
        {
            // The single-argument Timer constructor starts with an infinite due time and period,
            // so this timer never fires until Change is called.
            return new TimerAdapter(new Timer(callback));
        }

        /// <inheritdoc />
        public ITimer Create(TimerCallback callback, object state, int dueTime, int period)
        {
            return new TimerAdapter(new Timer(callback, state, dueTime, period));
        }

        /// <inheritdoc />
        public ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            return new TimerAdapter(new Timer(callback, state, dueTime, period));
        }

        private sealed class TimerAdapter : ITimer
        {
            private Timer Timer { get; set; }

            public TimerAdapter(Timer timer)
            {
                Timer = timer;
            }

            /// <inheritdoc />
            public bool Change(int dueTime, int period)
            {
                return Timer.Change(dueTime, period);
            }

            /// <inheritdoc />
            public bool Change(TimeSpan dueTime, TimeSpan period)
            {
                return Timer.Change(dueTime, period);
            }

            /// <inheritdoc />
            public void Dispose()
            {
                Timer.Dispose();
            }

            /// <inheritdoc />
            public bool Dispose(WaitHandle notifyObject)
            {
                // Timer.Dispose(WaitHandle) returns false if the timer was already disposed;
                // otherwise it signals notifyObject once pending callbacks have completed.
                return Timer.Dispose(notifyObject);
            }
        }
    }
}
