#region

using System;
using System.Windows;

#endregion

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    /// <summary>
    /// These extensions are for WPF windows that must stay gaze-interactive while shown modally.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        ///     A special method for showing windows modally and having them interacting with the eye tracker in a non modal
        ///     fashion.
        ///     The EyeXframework's interaction gets into tunnel mode when showing modal explicitly since the user is not
        ///     expected to use other components than the currently active dialog.
        ///     This extension manages the windows on untill ShowModalDialog returns.
        /// </summary>
        /// <param name="instance"></param>
        public static bool? ShowModalDialog(this Window instance)
        {
            return ShowModalDialog(instance, null, null);
        }

        /// <summary>
        ///     A special method for showing windows modally that takes a time out with it.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="timeout">A timespan for how long the dialog should at most be shown</param>
        /// <param name="timeoutResult">The result that should be set if the previous timeout occurs.</param>
        public static bool? ShowModalDialog(this Window instance, TimeSpan? timeout, bool? timeoutResult)
        {
            // The group is looked up before the dialog opens. A window with no registered root
            // group is shown without modal gaze restriction.
            var modalInteractionGroup = TecClient.InteractionManager.RegionManager.FindRootGroup(instance);
            try
            {
                if (modalInteractionGroup != null)
                    Regions.PushModalInteractionGroup(modalInteractionGroup);
                // The watchdog is disposed once ShowDialog returns, which stops the timer so it
                // cannot fire against a window that is already closed.
                using (new WindowCloseWatchdog(instance, timeout, timeoutResult))
                    return instance.ShowDialog();
            }
            finally
            {
                // The same group object that was pushed must be popped.
                if (modalInteractionGroup != null)
                    Regions.PopModalInteractionGroup(modalInteractionGroup);
            }
        }

        #region Nested type: WindowCloseWatchdog

        /// <summary>
        ///     Closes the window by setting dialog result when timeout occurs
        /// </summary>
        private sealed class WindowCloseWatchdog : IDisposable
        {
            private readonly System.Windows.Threading.DispatcherTimer _closeTimer;
            private readonly Window _window;
            private readonly bool? _result;

            /// <summary>
            ///     Watches the window for possible window close through timeout
            /// </summary>
            /// <param name="window">The window to monitor closing for</param>
            /// <param name="timeout">
            ///     How long the window should at most be open. If null is take the watch dog creates no timer and
            ///     does not monitor the window for closing.
            /// </param>
            /// <param name="dialogResult">The dialog result to get if the window closes because of timeout</param>
            public WindowCloseWatchdog(Window window, TimeSpan? timeout, bool? dialogResult)
            {
                _window = window;
                _result = dialogResult;
                if (timeout != null)
                {
                    // The timer is tied to the calling thread's dispatcher, so the caller must be
                    // the window's UI thread for the tick to touch the window.
                    var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                    // Background priority lets pending input and rendering run before the forced
                    // close.
                    _closeTimer = new System.Windows.Threading.DispatcherTimer(timeout.Value,
                        System.Windows.Threading.DispatcherPriority.Background,
                        OnTimerTick, dispatcher);
                    _closeTimer.Start();
                }
            }

            private void OnTimerTick(object sender, EventArgs e)
            {
                // The timer is stopped first so that it cannot tick a second time while Close is
                // running.
                _closeTimer.Stop();
                // Setting DialogResult on a window shown with ShowDialog already closes it. That
                // result becomes the return value of ShowModalDialog.
                _window.DialogResult = _result;
                _window.Close();
            }

            public void Dispose()
            {
                // With no timeout, no timer is ever created, so the null check is needed.
                if (_closeTimer != null)
                    _closeTimer.Stop();
            }
        }

        #endregion
    }
}
