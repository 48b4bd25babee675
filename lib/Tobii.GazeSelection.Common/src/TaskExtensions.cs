namespace Tobii.GazeSelection.Common
{
    using System;
    using System.Threading.Tasks;

    public static class TaskExtensions
    {
        /// <summary>
        /// The task's result once it completes within <paramref name="timeout"/>; the default value
        /// when it does not, or fails.
        /// </summary>
        public static T GetAsyncValue<T>(this Task<T> task, TimeSpan timeout)
        {
            try
            {
                return task.Wait(timeout) ? task.Result : default(T);
            }
            catch (AggregateException)
            {
                return default(T);
            }
        }
    }
}
