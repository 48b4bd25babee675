/*
 * Starts each subscriber of an event asynchronously through BeginInvoke and blocks until all have
 * finished. It then collects each result with EndInvoke and rethrows the first subscriber
 * exception with its original stack trace.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class EventHandlerExtensions
    {
        public static void BeginInvokeForAllDelegates<T>(this EventHandler<T> eventHandler, object sender, T eventArgs)
        {
            var delegates = eventHandler?.GetInvocationList();

            if (delegates == null || !delegates.Any())
            {
                return;
            }

            // OfType drops any invocation-list entry that is not an EventHandler<T>. Each
            // remaining delegate starts at once and is paired with its IAsyncResult for the later
            // EndInvoke.
            var invocations = delegates
                .OfType<EventHandler<T>>()
                .Select(@delegate => Tuple.Create(@delegate, @delegate?.BeginInvoke(sender, eventArgs, null, null)))
                .ToArray();

            var waitHandles = invocations.Select(r => r.Item2?.AsyncWaitHandle)
                .Where(handle => handle != null)
                .ToArray();

            if (waitHandles.Any())
            {
                // The caller's thread waits here until every started subscriber has run.
                WaitHandle.WaitAll(waitHandles);
            }

            // EndInvoke rethrows a subscriber's exception; the first one thrown is held until
            // every EndInvoke call has run and the handles are closed.
            ExceptionDispatchInfo firstError = null;
            foreach (var invocation in invocations)
            {
                try
                {
                    invocation.Item1?.EndInvoke(invocation.Item2);
                }
                catch (Exception ex)
                {
                    if (firstError == null)
                    {
                        firstError = ExceptionDispatchInfo.Capture(ex);
                    }
                }
            }

            // The handles are closed after every EndInvoke and before any rethrow, so a failing
            // subscriber does not leave them open.
            foreach (var waitHandle in waitHandles)
            {
                waitHandle.Close();
            }

            firstError?.Throw();
        }
    }
}
