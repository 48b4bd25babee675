using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// Class with helper function(s) for common single instance and multiple instance sync mechanisms via mutexes,
    /// like "[should we allow multiple instances]" and "[do I need to wait for another instance to finish]".
    /// </summary>
    public static class MutexHelpers
    {
        /// <summary>
        /// Try to get a global mutex for given GUID.
        /// </summary>
        /// <param name="guid">GUID used to name the global mutex.</param>
        /// <param name="onException">Callback for sync mechanism creation exceptions.</param>
        /// <returns>True if the mutex was newly created, otherwise false.</returns>
        public static bool TryGetGlobalMutex(Guid guid, Action<Exception> onException = null)
        {
            // The interpolated guid has no braces, so they are added explicitly; the Global prefix
            // makes the name visible across all sessions.
            var mutexName = $"Global\\{{{guid}}}";
            try
            {
                // The mutex is disposed before returning, so it is held only momentarily; a true
                // result means no other process had it open at that moment.
                using (new Mutex(true, mutexName, out var globalMutexCreated))
                {
                    return globalMutexCreated;
                }
            }
            catch (Exception e)
            {
                // Any failure, such as access denied on a mutex created by another account,
                // reports false as if another instance existed.
                onException?.Invoke(e);
                return false;
            }
        }
    }
}
