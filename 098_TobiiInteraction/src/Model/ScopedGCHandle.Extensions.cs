using System;
using System.Threading.Tasks;
using Tobii.EyeX.Client;
using Tobii.Interaction.Client;

namespace Tobii.Interaction.Model
{
    /// <summary>
    ///     Useful extensions to facilitate working with tasks.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        ///     Runs the provided action on a TaskCompletionSource and returns its task.
        ///     An exception thrown by the action is set on the task.
        /// </summary>
        public static Task<TValue> Work<TValue>
            (this TaskCompletionSource<TValue> self, Action<TaskCompletionSource<TValue>> work)
        {
            // An exception from work is moved onto the task instead of reaching the caller. If
            // work already completed the source, SetException itself throws
            // InvalidOperationException.
            try
            {
                work(self);
            }
            catch (Exception ex)
            {
                self.SetException(ex);
            }
            return self.Task;
        }

        /// <summary>
        ///     Completes the task according to the result code of an asynchronous operation.
        /// </summary>
        /// <param name="source">The task completion source to complete.</param>
        /// <param name="asyncData">The data of the asynchronous operation.</param>
        /// <typeparam name="TData">The type of the result data.</typeparam>
        public static void CompleteAsyncOperation<TData>(
            this TaskCompletionSource<TData> source, IAsyncData asyncData) where TData: InteractionObject
        {
            Framework.ResultCode resultCode;
            // A missing result code becomes Unknown, which falls through to the failure branch.
            if (!asyncData.TryGetResultCode(out resultCode))
            {
                resultCode = Framework.ResultCode.Unknown;
            }

            switch (resultCode)
            {
                case Framework.ResultCode.Ok:
                    // Data must be a TData here, or the cast throws out of this method rather than
                    // failing the task.
                    source.SetResult((TData) asyncData.Data);
                    break;

                case Framework.ResultCode.Cancelled:
                    source.SetCanceled();
                    break;

                default:
                    source.SetException(new InteractionApiException(resultCode, asyncData.ErrorMessage));
                    break;
            }
        }
    }
}
