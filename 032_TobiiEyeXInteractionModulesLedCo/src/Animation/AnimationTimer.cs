using System;
using System.Diagnostics;
using System.Threading;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Represents an animation timer
    /// </summary>
    public class AnimationTimer : IDisposable, ITickProvider
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="AnimationTimer"/> class.
        /// </summary>
        public AnimationTimer()
        {
            _stopwatch = new Stopwatch();
        }
        #endregion Constructors

        #region Dispose pattern

        /// <summary>
        ///     Releases any resources like timers and stopwatches.
        /// </summary>
        public void Dispose()
        {
            _stopwatch?.Stop();

            _timer?.Dispose();
        }
        #endregion Dispose pattern

        #region Interface implementation

        /// <summary>
        ///     Starts the timer to trigger at the specified frequency
        /// </summary>
        /// <param name="targetFrequency">The target rate for the timer (Hertz)</param>
        /// <param name="receiver">The method to notify</param>
        /// <returns>True if the clock started, false if already running</returns>
        public bool Start(double targetFrequency, Tick receiver)
        {
            if (targetFrequency <= 0)
            {
                throw new ArgumentException("targetFrequency must be greater than zero");
            }

            // Check if already running, if so return false.
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                return false;
            }

            _pulse = receiver ?? throw new ArgumentNullException("receiver");

            // The frequency in hertz is converted to a period in milliseconds of at least 1. For
            // example, 30 Hz gives round(33.3), which is 33 ms.
            int frequency = (int)Math.Max(Math.Round(1000.0 / targetFrequency), 1);

            // _last is taken before the stopwatch resumes, so the first tick's delta covers only
            // time that has actually run.
            _last = _stopwatch.Elapsed;
            _stopwatch.Start();
            // Due time 0 makes the first callback fire immediately rather than one period later.
            _timer = new Timer(TimerCallback, true, 0, frequency);

            return true;
        }

        /// <summary>
        ///     Stops the timer
        /// </summary>
        /// <returns>True if the clock stopped, false if already stopped</returns>
        public bool Stop()
        {
            // This only reads _running, since the compare value is the same as the stored value;
            // it does not clear the flag.
            if (Interlocked.CompareExchange(ref _running, _running, 0) == 0)
            {
                return false;
            }

            // Prevent timer from triggering again
            _timer.Change(-1, -1);

            int threadid = Thread.CurrentThread.ManagedThreadId;
            // If Stop is called from inside the callback, this thread already owns the lock, so
            // waiting would deadlock.
            int execute = Interlocked.CompareExchange(ref _timerLock, threadid, threadid);
            if (execute != threadid)
            {
                // Waits until any callback in flight releases the lock, then takes it so no later
                // callback can enter.
                while (Interlocked.CompareExchange(ref _timerLock, threadid, 0) != threadid)
                {
                    Thread.Yield(); // No point in spinning this early.
                }
            }

            // Release resources
            _stopwatch.Stop();
            _timer.Dispose();
            _pulse = null;

            // Reset flags
            Interlocked.Exchange(ref _timerLock, 0);
            // _running is cleared last, so Start cannot create a new timer while the old one is
            // still being torn down.
            Interlocked.Exchange(ref _running, 0);
            return true;
        }
        #endregion Interface implementation

        #region Private

        private readonly Stopwatch _stopwatch;
        private Timer _timer;
        private TimeSpan _last;
        private Tick _pulse;
        private int _timerLock;
        private int _running;

        private void TimerCallback(object state)
        {
            // Prevent re-entry if the previous call didn't complete in time.
            // Say, for example, that the animation would jitter the GPU with data causing a stall.
            int threadid = Thread.CurrentThread.ManagedThreadId;
            // A callback that finds the lock held simply skips the frame. Its elapsed time is then
            // counted in the next delta, because _last is unchanged.
            int execute = Interlocked.CompareExchange(ref _timerLock, threadid, 0);
            if (execute != 0)
            {
                return;
            }

            try
            {
                var pulse = _pulse;
                if (pulse == null)
                {
                    return;
                }

                var elapsed = _stopwatch.Elapsed;
                pulse(elapsed, elapsed.Subtract(_last));

                _last = elapsed;
            }
            finally
            {
                Interlocked.Exchange(ref _timerLock, 0);
            }
        }
        #endregion Private
    }
}
