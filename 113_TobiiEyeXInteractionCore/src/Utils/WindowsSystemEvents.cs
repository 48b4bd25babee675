using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// The system's own session and power mode events, as Windows raises them to this process.
    /// </summary>
    public sealed class WindowsSystemEvents : ISystemEvents
    {
        public event SessionSwitchEventHandler SessionSwitch
        {
            add { SystemEvents.SessionSwitch += value; }
            remove { SystemEvents.SessionSwitch -= value; }
        }

        public event PowerModeChangedEventHandler PowerModeChanged
        {
            add { SystemEvents.PowerModeChanged += value; }
            remove { SystemEvents.PowerModeChanged -= value; }
        }
    }
}
