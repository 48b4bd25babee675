/*
 * Raises events. Two null-safe raisers call a handler directly, and a third starts every
 * subscriber of a generic handler asynchronously, waits for all of them, then rethrows the first
 * failure.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class EventHandlerExtensions
    {
        public static void Raise(EventHandler eventHandler, object sender, EventArgs eventArgs)
        {
            eventHandler?.Invoke(sender, eventArgs);
        }

        public static void Raise<T>(EventHandler<T> eventHandler, object sender, T eventArgs)
        {
            eventHandler?.Invoke(sender, eventArgs);
        }

        public static void BeginInvokeForAllDelegates<T>(this EventHandler<T> eventHandler, object sender, T eventArgs)
        {
            var invocationList = eventHandler?.GetInvocationList();

            if (invocationList == null || !invocationList.Any())
                return;

            // OfType skips any delegate in the list that is not an EventHandler<T>. Each kept
            // delegate is started with BeginInvoke and paired with its IAsyncResult, so EndInvoke
            // can be matched to it later.
            var tupleList = invocationList.OfType<EventHandler<T>>().Select(@delegate =>
                Tuple.Create(@delegate, @delegate?.BeginInvoke(sender, eventArgs, null, null))).ToArray();

            var waiters =
                tupleList.Select(r => r.Item2?.AsyncWaitHandle).Where(handle => handle != null).ToArray();

            // Blocks the calling thread until every started subscriber has finished.
            if (waiters.Any())
                WaitHandle.WaitAll(waiters);

            Exception firstError = null;
            // EndInvoke runs for every pair even after one throws, so each asynchronous call is
            // completed and only the first exception is kept.
            foreach (var t in tupleList)
            {
                try
                {
                    t.Item1?.EndInvoke(t.Item2);
                }
                catch (Exception e)
                {
                    if (firstError == null)
                        firstError = e;
                }
            }

            foreach (var handle in waiters)
                handle.Close();

            // ExceptionDispatchInfo rethrows with the subscriber's original stack trace instead of
            // this frame's.
            if (firstError != null)
                ExceptionDispatchInfo.Capture(firstError).Throw();
        }
    }
}
