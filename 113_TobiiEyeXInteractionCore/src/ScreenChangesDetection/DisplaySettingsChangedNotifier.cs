/*
 * Forwards the system-wide display-settings-changed event as an instance event, with this object
 * as sender and empty event arguments.
 */
using System;
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection
{
    internal class DisplaySettingsChangedNotifier : IDisplaySettingsChangedNotifier
    {
        public DisplaySettingsChangedNotifier()
        {
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
        }

        public event EventHandler DisplaySettingsChanged;

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null invocation.
            EventHandler displaySettingsChanged = DisplaySettingsChanged;
            if (displaySettingsChanged != null)
            {
                displaySettingsChanged(this, EventArgs.Empty);
            }
        }
    }
}
