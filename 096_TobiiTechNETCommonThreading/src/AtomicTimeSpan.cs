using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Threading
{
    /// <summary>
    /// Provides atomic access to a <see cref="TimeSpan"/> value.
    /// </summary>
    public class AtomicTimeSpan
    {
        /// <summary>
        /// The span is held as a tick count so it fits a single long and can be read and swapped
        /// atomically by Interlocked.
        /// </summary>
        private long _ticks;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtomicTimeSpan"/> class.
        /// </summary>
        public AtomicTimeSpan()
        {
            _ticks = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtomicTimeSpan"/> class from a specified <see cref="System.TimeSpan"/> value.
        /// </summary>
        /// <param name="timeSpan">Initial value.</param>
        public AtomicTimeSpan(TimeSpan timeSpan)
        {
            _ticks = timeSpan.Ticks;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        public TimeSpan Get()
        {
            // The tick count is read atomically before conversion, so a concurrent Set can never
            // produce a mix of old and new halves.
            return TimeSpan.FromTicks(Interlocked.Read(ref _ticks));
        }

        /// <summary>
        /// Atomically sets a new value and returns the original value.
        /// </summary>
        /// <param name="value">The value.</param>
        public TimeSpan GetAndSet(TimeSpan value)
        {
            // This returns the span that was stored before the exchange, rebuilt from its ticks.
            return TimeSpan.FromTicks(Interlocked.Exchange(ref _ticks, value.Ticks));
        }

        /// <summary>
        /// Atomically sets the new <see cref="TimeSpan"/> value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Set(TimeSpan value)
        {
            Interlocked.Exchange(ref _ticks, value.Ticks);
        }

        /// <summary>
        /// Compares two <see cref="TimeSpan"/> values for equality, if they are equal replaces one of the values. If compare fail silently then another Get() needs to be made.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="update">The update value.</param>
        /// <returns>True if the values where equal otherwise false.</returns>
        public bool CompareAndSet(TimeSpan expected, TimeSpan update)
        {
            // TimeSpan equality compares ticks, which is the same test CompareExchange applies.
            // Example: stored 2s, CompareAndSet(2s, 3s) returns true and stores 3s.
            return expected == CompareExchange(expected, update);
        }

        /// <summary>
        /// Compares two values for equality and if they are equal it replaces one of the values.
        /// The compare-exchange operation returns the original value at the comparand address.
        /// This might be a real problem if the value we have is the same as the value we want to compare to.
        /// In this case ambiguity may occur!
        /// </summary>
        /// <param name="expected">The expected <see cref="TimeSpan" /> value.</param>
        /// <param name="update">The update <see cref="TimeSpan" /> value.</param>
        /// <returns>The value that was in the AtomicTimeSpan instance before the compare exchange operation.</returns>
        public TimeSpan CompareExchange(TimeSpan expected, TimeSpan update)
        {
            // Ticks are compared exactly, so spans that differ by a single tick do not match.
            return TimeSpan.FromTicks(Interlocked.CompareExchange(ref _ticks, update.Ticks, expected.Ticks));
        }
    }
}
