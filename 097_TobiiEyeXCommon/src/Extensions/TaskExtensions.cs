using System;
using System.Threading.Tasks;

namespace Tobii.EyeX.Common.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the work with the completion source and returns its task.
        /// </summary>
        public static Task<T> Work<T>(this TaskCompletionSource<T> self, Action<TaskCompletionSource<T>> work)
        {
            work(self);
            return self.Task;
        }
    }
}
