/*
 * Turns the engine's callback-based async calls into Tasks of ResultCode. Both public methods
 * create a TaskCompletionSource and wrap it in an AsyncDataHandler that routes to
 * CompletionHandler. They then start the engine call with that handler and return the task. The
 * task completes only once the handler runs.
 */
using System;
using System.Threading.Tasks;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Configuration.InteractionEngine
{
    public static class InteractionEngineUtils
    {
        /// <summary>
        /// Helper method to await an engine action via a task
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static Task<ResultCode> InvokeAsyncInteractionEngineFunction(Action<AsyncDataHandler> action)
        {
            var completion = new TaskCompletionSource<ResultCode>();
            var handler = new AsyncDataHandler(a => CompletionHandler(a, completion));

            action.Invoke(handler);

            return completion.Task;
        }

        public static Task<ResultCode> SetState<T>(this IContext context, string statePath, T value)
        {
            var completionSource = new TaskCompletionSource<ResultCode>();
            var handler = new AsyncDataHandler(a => CompletionHandler(a, completionSource));
            context.SetStateAsync(statePath, value, handler);
            return completionSource.Task;
        }

        /// <summary>
        /// Maps the callback to a result: a readable code other than Ok is passed through, while Ok
        /// and an unreadable code both complete with Ok. TrySetResult keeps a second callback from
        /// throwing.
        /// </summary>
        private static void CompletionHandler(IAsyncData asyncData, TaskCompletionSource<ResultCode> taskCompletionSource)
        {
            if (asyncData.TryGetResultCode(out var resultCode))
            {
                if (resultCode != ResultCode.Ok)
                {
                    taskCompletionSource.TrySetResult(resultCode);
                    return;
                }
            }

            taskCompletionSource.TrySetResult(ResultCode.Ok);
        }
    }
}
