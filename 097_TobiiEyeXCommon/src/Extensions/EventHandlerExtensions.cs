using System;
using System.ComponentModel;

namespace Tobii.EyeX.Common.Extensions
{
    /// <summary>
    /// Raises events without a null check at the caller. The Safe forms call every handler even
    /// when one throws, and pass each exception to onError.
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            handler?.Invoke(sender, args);
        }

        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            handler?.Invoke(sender, args);
        }

        public static void Raise(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs args)
        {
            handler?.Invoke(sender, args);
        }

        public static void RaiseSafe(this EventHandler handler, object sender, EventArgs args, Action<Exception> onError = null)
        {
            RaiseSafe<EventHandler>(handler, h => h(sender, args), onError);
        }

        public static void RaiseSafe<T>(this EventHandler<T> handler, object sender, T args, Action<Exception> onError = null)
        {
            RaiseSafe<EventHandler<T>>(handler, h => h(sender, args), onError);
        }

        private static void RaiseSafe<THandler>(Delegate handler, Action<THandler> invoke, Action<Exception> onError)
        {
            if (handler == null)
            {
                return;
            }

            foreach (var single in handler.GetInvocationList())
            {
                try
                {
                    invoke((THandler)(object)single);
                }
                catch (Exception exception)
                {
                    onError?.Invoke(exception);
                }
            }
        }
    }
}
