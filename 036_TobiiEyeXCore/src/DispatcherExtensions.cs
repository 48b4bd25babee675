/*
 * Extension helpers that run a delegate on a WPF dispatcher's thread, calling it directly when the
 * caller is already on that thread and otherwise through a blocking Invoke.
 */
using System;
using System.Windows.Threading;

namespace Tobii.EyeX.Core
{
    internal static class DispatcherExtensions
    {
        public static T CreateOnDispatcher<T>(this Dispatcher dispatcher, Func<T> createFunc)
        {
            return dispatcher.CheckAccess() ? createFunc() : dispatcher.Invoke(createFunc);
        }

        public static void RunOnDispatcher(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
