using System;


namespace Tobii.Service.TemporaryCommon
{
    public static class MutexHelpers
    {
        public static Guid InstallationMutex = new Guid("{125122d9-cdaa-4e83-826f-d49062ea983d}");

        /// <summary>
        /// Tries to create the global mutex for the given guid.
        /// This will indicate if another application holding the mutex
        /// is currently running. The mutex is disposed again before returning.
        /// </summary>
        /// <returns>true if the mutex could be created</returns>
        public static bool TryGetGlobalMutex(Guid guid)
        {
            // The doubled braces emit literal braces around the unbraced Guid text, giving
            // Global\{125122d9-...}. The Global prefix makes the name shared across sessions.
            string mutexGuidString = string.Format("Global\\{{{0}}}", guid);

            bool mutexCreatedNew;
            try
            {
                // If another process already holds this name, createdNew is false. Exceptions,
                // such as access denied, also report false.
                using (new System.Threading.Mutex(true, mutexGuidString, out mutexCreatedNew))
                {
                }
            }
            catch (Exception)
            {
                return false;
            }

            return mutexCreatedNew;
        }
    }
}
