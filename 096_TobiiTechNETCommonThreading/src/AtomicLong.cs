using System.Threading;

namespace Tobii.Tech.NETCommon.Threading
{
    /// <summary>
    /// Provides atomic access to a <see cref="long"/> value..
    /// </summary>
    public class AtomicLong
    {
        /// <summary>
        /// All access after construction goes through Interlocked, so 64-bit reads and writes stay
        /// whole in a 32-bit process.
        /// </summary>
        private long _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtomicLong"/> class.
        /// </summary>
        /// <param name="initialValue">Initial value.</param>
        public AtomicLong(long initialValue = 0)
        {
            _value = initialValue;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <returns></returns>
        public long Get()
        {
            return Interlocked.Read(ref _value);
        }

        /// <summary>
        /// Atomically sets a new value and returns the original value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public long GetAndSet(long value)
        {
            return Interlocked.Exchange(ref _value, value);
        }

        /// <summary>
        /// Atomically sets the new value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Set(long value)
        {
            Interlocked.Exchange(ref _value, value);
        }

        /// <summary>
        /// Compares two values for equality, if they are equal replaces one of the values. If compare fail silently then another Get() needs to be made.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="update">The update value.</param>
        /// <returns>True if the values where equal otherwise false.</returns>
        public bool CompareAndSet(long expected, long update)
        {
            // This succeeds only when the value returned, which is the previous stored value,
            // equals expected. Example: stored 5, CompareAndSet(5, 6) returns true and stores 6,
            // while CompareAndSet(4, 6) returns false and leaves 5.
            return expected == CompareExchange(expected, update);
        }

        /// <summary>
        /// Compares two values for equality and if they are equal it replaces one of the values.
        /// The compare-exchange operation returns the original value at the comparand address.
        /// This might be a real problem if the value we have is the same as the value we want to compare to.
        /// In this case ambiguity may occur!
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="update">The update value.</param>
        /// <returns>The value that was in the AtomicLong instance before the compare exchange operation.</returns>
        public long CompareExchange(long expected, long update)
        {
            // Argument order differs from this method's parameters because
            // Interlocked.CompareExchange takes the new value before the comparand.
            return Interlocked.CompareExchange(ref _value, update, expected);
        }

        /// <summary>
        /// Safe increment of a value. A wrapper for the Dot NET method Increment.
        /// </summary>
        /// <returns></returns>
        public long Increment()
        {
            // This returns the value after incrementing. Past long.MaxValue it wraps to
            // long.MinValue without throwing.
            return Interlocked.Increment(ref _value);
        }

        /// <summary>
        /// Safe decrement value. A wrapper for the Dot NET method Decrement.
        /// </summary>
        /// <returns></returns>
        public long Decrement()
        {
            // This returns the value after decrementing. Below long.MinValue it wraps to
            // long.MaxValue without throwing.
            return Interlocked.Decrement(ref _value);
        }
    }
}
