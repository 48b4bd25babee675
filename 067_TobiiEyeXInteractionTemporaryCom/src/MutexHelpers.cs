namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Threading;

    /// <summary>
    /// Helpers for managing Mutexes.
    /// </summary>
    public static class MutexHelpers
    {
        /// <summary>
        /// Try getting a mutex.
        /// </summary>
        public static bool TryGetGlobalMutex(Guid guid)
        {
            // The doubled braces escape to single ones, giving
            // Global\{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}. The Global prefix places the name in
            // the namespace shared by all sessions.
            var mutexName = string.Format("Global\\{{{0}}}", guid);
            bool isOwned;
            try
            {
                // We construct a global mutex here to get a kernel object that will live beyond the lifetime of the
                // process. 
                using (var mutex = new Mutex(true, mutexName, out isOwned))
                {
                    // Purpose has been achieved, dispose it right away
                }
            }
            catch (Exception)
            {
                // Mutex acquiry failed, so someone else holds it.
                return false;
            }

            // True only when this call created the mutex. The result is false when the name
            // already existed or construction threw, for example with access denied.
            return isOwned;
        }

        public static Guid InstallationMutex = new Guid("125122d9-cdaa-4e83-826f-d49062ea983d");
    }
}
