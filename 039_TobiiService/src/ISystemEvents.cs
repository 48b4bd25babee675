using Microsoft.Win32;

namespace Tobii.Service
{
    /// <summary>
    /// Raise system events (PowerModeChanged/SessionSwutched) with a channel.
    /// This interface is to raise events (user plugins subscribe to).
    /// </summary>
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/microsoft.win32.systemevents(v=vs.110).aspx"/>
    public interface ISystemEvents
    {
        /// <summary>
        /// Occurs when the user session has switched.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/microsoft.win32.systemevents.sessionswitch"/>
        event SessionSwitchEventHandler SessionSwitch;

        /// <summary>
        /// Occurs when the computer changes from the active to the suspended mode (power mode), and vice versa.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/microsoft.win32.systemevents.powermodechanged"/>
        event PowerModeChangedEventHandler PowerModeChanged;

        /// <summary>
        /// Raise SessionSwitched system event.
        /// </summary>
        /// <param name="reason">SessionSwitchReason SessionLogon / SessionLogoff</param>
        void NotifySessionChanged(SessionSwitchReason reason);

        /// <summary>
        /// Raise PowerModeChanged system event.
        /// </summary>
        /// <param name="mode">Suspend / Resume</param>
        void NotifyPowerModeChanged(PowerModes mode);
    }
}
