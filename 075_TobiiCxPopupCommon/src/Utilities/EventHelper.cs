using System;
using System.Runtime.CompilerServices;
using Tobii.Cx.Popup.Common.Logging;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Provides helper methods for the <see cref="Delegate"/> class
    /// to simplify event firing.
    /// </summary>
    public static class EventHelper
    {
        /// <summary>
        /// Invokes each subscriber individually. If a single subscriber
        /// throws an exception the exception is logged and the remaining
        /// subscribers are still invoked.
        /// </summary>
        /// <param name="del">Should always be the name of the event.</param>
        /// <param name="sender">Usually the instance raising the event.</param>
        /// <param name="e">Event args. <see cref="EventArgs.Empty"/> is perfectly acceptable.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fire(Delegate del, object sender, EventArgs e)
        {
            if (del == null)
                return;

            foreach (Delegate subscriber in del.GetInvocationList())
            {
                try
                {
                    subscriber.DynamicInvoke(sender, e);
                }
                catch (Exception exc)
                {
                    Log.ErrorFormat(exc, "EventHelper subscriber throw, sender={0}, args={1}", sender, e);
                }
            }
        }

        private delegate void AsyncFireDelegate(Delegate del, object sender, EventArgs e);

        /// <summary>
        /// Invokes each subscriber asynchronously. This means that each subscriber
        /// might be executed in it own thread. Exceptions thrown by the subscriber
        /// are not handled by the additional thread and thus any exception thrown
        /// during subscriber execution is ignored.
        /// 
        /// You should always use this method when firing an event to avoid possible
        /// crashes because of unhandled exceptions.
        /// </summary>
        /// <param name="del">Should always be the name of the event.</param>
        /// <param name="sender">Usually the instance raising the event.</param>
        /// <param name="e">Event args. <see cref="EventArgs.Empty"/> is perfectly acceptable.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FireAsync(Delegate del, object sender, EventArgs e)
        {
            if (del == null)
                return;

            Delegate[] subscribers = del.GetInvocationList();
            var asyncFireDelegate = new AsyncFireDelegate(InvokeDelegate);
            var asyncCallback = new AsyncCallback(ar =>
            {
                ar.AsyncWaitHandle.Close(); 
            });

            foreach (Delegate subscriber in subscribers)
            {
                asyncFireDelegate.BeginInvoke(subscriber, sender, e, asyncCallback, null);
            }
        }

        private static void InvokeDelegate(Delegate del, object sender, EventArgs e)
        {
            del.DynamicInvoke(sender, e);
        }
    }
}
