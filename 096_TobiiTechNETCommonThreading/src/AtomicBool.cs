using System.Threading;

namespace Tobii.Tech.NETCommon.Threading
{
    /// <summary>
    /// Provides atomic access to a <see cref="bool"/> value.
    /// </summary>
    public class AtomicBool
    {
        /// <summary>
        /// Stored as a long rather than a bool so the Interlocked methods, which have no bool
        /// overload, can operate on it. Only 0 and 1 are ever written.
        /// </summary>
        private long _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtomicBool"/> class.
        /// </summary>
        /// <param name="initialValue">The initial value.</param>
        public AtomicBool(bool initialValue = false)
        {
            _value = initialValue ? 1 : 0;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <returns></returns>
        public bool Get()
        {
            // Interlocked.Read gives an atomic 64-bit read even in a 32-bit process, where a plain
            // long read could tear.
            return Interlocked.Read(ref _value) != 0;
        }

        /// <summary>
        /// Atomically sets a new value and returns the original value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool GetAndSet(bool value)
        {
            // Exchange returns the previous stored value, so any nonzero value maps back to true.
            return Interlocked.Exchange(ref _value, value ? 1 : 0) != 0;
        }

        /// <summary>
        /// Atomically sets the new value.
        /// </summary>
        /// <param name="update">The update.</param>
        public void Set(bool update)
        {
            Interlocked.Exchange(ref _value, update ? 1 : 0);
        }

        /// <summary>
        /// Compares two values for equality and, if they are equal, replaces one of the values.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="update">The update.</param>
        /// <returns></returns>
        public bool CompareAndSet(bool expected, bool update)
        {
            var expectedInt = expected ? 1 : 0;
            // CompareExchange returns the value that was stored before the call, so equality with
            // the expected value means the swap took place. Example: stored 0, expected false,
            // update true gives 0 back and a result of true.
            return expectedInt == Interlocked.CompareExchange(ref _value, update ? 1 : 0, expectedInt);
        }
    }
}
