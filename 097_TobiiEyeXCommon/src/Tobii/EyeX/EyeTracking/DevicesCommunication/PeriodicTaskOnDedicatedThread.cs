/*
 * Runs an action repeatedly on its own thread at a fixed rate measured against one stopwatch,
 * until Dispose stops the loop and joins the thread. The constructor blocks its caller for the
 * initial delay before it starts the stopwatch and the thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public class PeriodicTaskOnDedicatedThread : IDisposable
    {
        private readonly Thread _thread;
        private bool _running;
        /// <summary>
        /// Absolute stopwatch time, in milliseconds, at which the next run is due. It grows by one
        /// period per run, so a late run does not push later runs back.
        /// </summary>
        private long _next;
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public PeriodicTaskOnDedicatedThread(TimeSpan dueTime, TimeSpan period, Action action)
        {
            long periodMilliseconds = (long)period.TotalMilliseconds;
            _next = 0;
            _running = true;

            // Initial wait
            if (dueTime.TotalMilliseconds > 0)
            {
                Thread.Sleep((int)dueTime.TotalMilliseconds);
            }

            _stopwatch.Start();

            // Create and start periodic run thread
            _thread = new Thread(() =>
            {
                while (_running)
                {
                    // Advancing from the schedule rather than from the current time keeps runs on
                    // a fixed grid. With a 100 ms period and an action that takes 130 ms, the next
                    // run starts at once and the one after it is back on time at 200 ms.
                    _next += periodMilliseconds;

                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        this.LogWarning("Error in Periodic Task On Dedicated Thread task", ex);
                    }

                    // Sleep until next wake up
                    while (_stopwatch.ElapsedMilliseconds < _next)
                    {
                        int millisecondsTimeout = (int)Math.Max(_next - _stopwatch.ElapsedMilliseconds, 0);

                        if (millisecondsTimeout > 0)
                        {
                            Thread.Sleep(millisecondsTimeout);
                        }
                    }
                }
            });
            _thread.Start();
        }

        /// <summary>
        /// Stops running the periodic task and waits for the thread to finish.
        /// </summary>
        public void Dispose()
        {
            // A second call finds _running false and returns without joining again.
            if (_running)
            {
                _running = false;

                // Wait for the thread to exit
                _thread.Join();
            }
        }
    }
}
