using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// The user session and power mode changes of this machine.
    /// </summary>
    public interface ISystemEvents
    {
        event SessionSwitchEventHandler SessionSwitch;

        event PowerModeChangedEventHandler PowerModeChanged;
    }
}
