/*
 * Shows and closes a single snooze window on the UI thread. The window is created on the first
 * show and reused for later shows while it stays open. Its Closed handler unsubscribes itself and
 * clears the field, so the next show builds a new window with the same view model.
 */
using System;
using System.Windows;
using Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur.UI;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
    public class SnoozeWindowHelper
    {
        private readonly ISnoozePrivacyScreenViewModel _snoozePrivacyScreenViewModel;

        public SnoozeWindowHelper(ISnoozePrivacyScreenViewModel snoozePrivacyScreenViewModel)
        {
            _snoozePrivacyScreenViewModel = snoozePrivacyScreenViewModel;
        }

        /// <summary>
        /// Non-null exactly while a window has been created and not yet closed; only the UI thread
        /// changes it.
        /// </summary>
        private SnoozePrivacyScreenWindow _snoozePrivacyScreenWindow;

        public void ShowSnoozeWindow()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The check runs inside the dispatch, so two calls from different threads cannot
                // both create a window.
                if (_snoozePrivacyScreenWindow == null)
                {
                    _snoozePrivacyScreenWindow = new SnoozePrivacyScreenWindow(_snoozePrivacyScreenViewModel);

                    _snoozePrivacyScreenWindow.Closed += SnoozePrivacyScreenWindow_Closed;
                }

                _snoozePrivacyScreenWindow.Show();
            });
        }

        public void CloseSnoozeWindow()
        {
            // The check runs on the caller's thread; closing is dispatched and raises Closed,
            // which clears the field.
            if (_snoozePrivacyScreenWindow != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => _snoozePrivacyScreenWindow.Close());
            }
        }

        void SnoozePrivacyScreenWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing lets the closed window be released, and clearing the field stops Show
            // from reusing a closed window.
            _snoozePrivacyScreenWindow.Closed -= SnoozePrivacyScreenWindow_Closed;
            _snoozePrivacyScreenWindow = null;
        }
    }
}
