using System;
using System.Windows;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.Common.Utils
{
    /// <summary>
    ///     An invoker using the application dispacher to invoke the action.
    /// </summary>
    public class ApplicationDispatcherInvoker : IInvoker
    {
        /// <summary>
        ///     Invoke the passed action.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        public void Invoke(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (Application.Current == null)
            {
                throw new InvalidOperationException("ApplicationDispatcherInvoker: Trying to invoke when Application.Current is null");
            }

            // Blocks until the action has run on the UI thread, and exceptions from the action
            // come back to the caller.
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        ///     Invoke the passed action.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        public void BeginInvoke(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (Application.Current == null)
            {
                throw new InvalidOperationException("ApplicationDispatcherInvoker: Trying to invoke when Application.Current is null");
            }

            // Queues the action and returns without waiting for it.
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
