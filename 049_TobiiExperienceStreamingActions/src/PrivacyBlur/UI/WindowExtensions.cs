/*
 * Runs an action on a window's dispatcher thread: directly when already on it, otherwise queued
 * (async) or waited for (sync).
 */
namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    internal static class WindowExtensions
    {
        internal static void InvokeUIActionAsync(this Window self, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (self.Dispatcher.CheckAccess())
            {
                // On the UI thread the async variant also runs the action inline before returning,
                // so callers there keep their ordering.
                action();
            }
            else
            {
                self.Dispatcher.InvokeAsync(action, priority);
            }
        }

        internal static void InvokeUIAction(this Window self, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (self.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                self.Dispatcher.Invoke(action, priority);
            }
        }
    }
}
