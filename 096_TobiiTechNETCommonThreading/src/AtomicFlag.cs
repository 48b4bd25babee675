using System.Threading;

namespace Tobii.Tech.NETCommon.Threading
{
    /// <summary>
    /// Provides atomic access to a flag. This can also be accomplished using AtomicLong but that is more heavy weight.
    /// </summary>
    public sealed class AtomicFlag
    {
        /// <summary>
        /// Only 0 and 1 are ever stored. A long is used so the Interlocked methods can operate on
        /// it.
        /// </summary>
        private long _flag;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtomicFlag"/> class.
        /// </summary>
        /// <param name="isSet">if set to <c>true</c> if set otherwise [<c>false</c>.</param>
        public AtomicFlag(bool isSet = false)
        {
            _flag = isSet ? 1 : 0;
        }

        /// <summary>
        /// Atomically sets the value to one and returns the old value. This would be same as this.GetAndSet(true).
        /// </summary>
        /// <returns></returns>
        public bool TestAndSet()
        {
            // This only writes 1 when the flag is 0. If the flag is already 1 it stays 1, and a
            // returned value of 1 means this call did not set the flag.
            return Interlocked.CompareExchange(ref _flag, 1, 0) == 1;
        }

        /// <summary>
        /// Sets the value to zero. This would be the same as this.Set(false).
        /// </summary>
        public void Clear()
        {
            // This is an unconditional atomic reset, so a later TestAndSet can succeed again.
            Interlocked.Exchange(ref _flag, 0);
        }
    }
}
