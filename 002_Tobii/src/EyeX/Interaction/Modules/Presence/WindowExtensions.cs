/*
 * Runs an action on a WPF window's dispatcher thread. When the caller is already on that thread,
 * the action runs inline and the priority is ignored.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    internal static class WindowExtensions
    {
        internal static void InvokeUIActionAsync(this Window self, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (self.Dispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }

            // Queues the action at the given priority and returns without waiting. InvokeUIAction
            // below blocks until the action has run.
            self.Dispatcher.InvokeAsync(action, priority);
        }

        internal static void InvokeUIAction(this Window self, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (self.Dispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }

            self.Dispatcher.Invoke(action, priority);
        }
    }
}
