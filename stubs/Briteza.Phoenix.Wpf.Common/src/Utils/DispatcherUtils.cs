// Stands in for the host app's dispatcher helper (the host is not in the tree).
using System;
using System.Windows;
using System.Windows.Threading;

namespace Briteza.Phoenix.Wpf.Common.Utils
{
    public static class DispatcherUtils
    {
        /// <summary>Runs the action on the application's UI thread and waits for it; at once when already there or with no application.</summary>
        public static void Dispatch(Action action, DispatcherPriority priority)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher is null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action, priority);
        }
    }
}
