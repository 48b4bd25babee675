using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Threading
{
    /// <summary>
    /// Collection of some field practice methods for Dot NET low level threading (e.g. <see cref="Monitor"/>).
    /// </summary>
    public static class Concurrent
    {
        /// <summary>
        /// Tries to acquire the lock on given lock object and only when succeeded it calls the action. Only one thread can acquire the lock at giving time.
        /// </summary>
        /// <param name="lockObject">
        /// Object to be locked while executing the action.
        /// The lock is already acquired in the method call as well!
        /// </param>
        /// <param name="action">The action.</param>
        public static void SingleThreadInvoke(object lockObject, Action action)
        {
            // A zero timeout means a busy lock makes this return at once, so the action is skipped
            // rather than queued.
            if (!Monitor.TryEnter(lockObject, TimeSpan.Zero))
            {
                return;
            }

            try
            {
                // The action runs while the lock is held. The same thread may re-enter because
                // Monitor is reentrant.
                action();

                Monitor.Exit(lockObject);
            }
            catch (Exception)
            {
                // The lock is released before the exception is rethrown, so a failing action never
                // leaves it held.
                Monitor.Exit(lockObject);

                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
