/*
 * Checks whether a machine-wide named mutex built from a GUID is newly created, releasing it
 * straight away.
 */
namespace Tobii.EyeX.Common.Application
{
    using System;
    using System.Threading;

    public static class MutexHelpers
    {
        public static bool TryGetGlobalMutex(Guid guid)
        {
            // For a GUID g the name is Global\{g}; the doubled braces in the format string produce
            // literal braces.
            var name = string.Format("Global\\{{{0}}}", guid);

            bool created;
            try
            {
                using (new Mutex(initiallyOwned: true, name: name, createdNew: out created))
                {
                }
            }
            catch (Exception)
            {
                // Any exception from creating or opening the mutex is reported as false instead of
                // being passed on.
                return false;
            }

            return created;
        }

        public static Guid InstallationMutex = new Guid("125122d9-cdaa-4e83-826f-d49062ea983d");
    }
}
