using System.Threading;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Stores the flag as an int because Interlocked only works on integer fields. 1 means true and
    /// 0 means false.
    /// </summary>
    public sealed class AtomicBoolean
    {
        public AtomicBoolean() : this(false)
        {
        }

        public AtomicBoolean(bool initialValue)
        {
            _currentValue = BoolToInt(initialValue);
        }

        /// <summary>
        /// Atomic get.
        /// </summary>
        /// <returns>the value if it is known at the time get is called, but may be stale at the time this returns since it does not block to wait for value to be set.</returns>
        public bool Get()
        {
            // Adding 0 reads the value atomically, with a full fence, and leaves it unchanged.
            return IntToBool(Interlocked.Add(ref _currentValue, 0));
        }

        public bool Value
        {
            get { return Get(); }
        }

        /// <summary>
        /// Atomic set.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>previous value</returns>
        public bool Set(bool value)
        {
            return IntToBool(Interlocked.Exchange(ref _currentValue, BoolToInt(value)));
        }

        /// <summary>
        /// Atomic comparison of current and comparand value The current value is set to the new value if, and only if,
        /// the comparand matches the current value.
        /// </summary>
        /// <param name="newValue">new value to set to current</param>
        /// <param name="comparand">comparand that needs to match the current for the current to be set to newValue</param>
        /// <returns>the original value of current</returns>
        public bool CompareAndSet(bool newValue, bool comparand)
        {
            int oldValue = BoolToInt(comparand);
            int newBackingValue = BoolToInt(newValue);

            return IntToBool(Interlocked.CompareExchange(ref _currentValue, newBackingValue, oldValue));
        }

        public bool TryCompareAndSet(bool newValue, bool comparand)
        {
            // CompareAndSet returns the value that was there before. That equals the comparand
            // only when the swap took place, so true means the value is now newValue.
            return CompareAndSet(newValue, comparand) == comparand;
        }

        private static int BoolToInt(bool value)
        {
            return value ? ValueTrue : ValueFalse;
        }

        private static bool IntToBool(int value)
        {
            // Any nonzero value reads as true, but only 0 and 1 are ever stored.
            return value != ValueFalse;
        }

        private const int ValueTrue = 1;
        private const int ValueFalse = 0;

        private int _currentValue;
    }
}
