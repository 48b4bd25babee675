/*
 * Gives a Task an explicit discard call: Forget accepts the task and does nothing with it.
 */
using System.Threading.Tasks;

namespace Tobii.Configuration.Common.Extensions
{
    public static class EyeTrackerAwaitableExtensions
    {
        #region ForgetTask
        public static void Forget(this Task task)
        {
        }
        #endregion
    }
}
