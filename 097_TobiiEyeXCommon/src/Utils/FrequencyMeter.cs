/*
 * Measures how often Step is called. A thread-pool timer fires every periodTimeMs, atomically
 * reads and resets the counter, and reports the count scaled to events per second.
 */
using System;
using System.Threading;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common.Utils
{
    public class FrequencyMeter : DisposableBase
    {
        int _counter = 0;

        Timer _timer;

        public FrequencyMeter(int periodTimeMs, Action<double> handleFrequencyValue)
        {
            _timer = new Timer(
                a =>
                {
                    // Example: 25 steps in a 500 ms period give 25 * 1000 / 500 = 50. With a due
                    // time of 0, the first tick fires at once and reports only what was counted
                    // since construction.
                    var frequency = Interlocked.Exchange(ref _counter, 0) * 1000.0 / periodTimeMs;

                    handleFrequencyValue(frequency);
                }, null, 0, periodTimeMs);
        }

        public void Step()
        {
            Interlocked.Increment(ref _counter);
        }

        protected override void DisposeManagedResources()
        {
            _timer.Dispose();

            base.DisposeManagedResources();
        }
    }
}
