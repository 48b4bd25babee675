using Microsoft.Win32;

namespace Tobii.Service
{
    /// <summary>
    /// The channel for the session and power events the service control manager reports to the
    /// service: the service raises them here, its helpers subscribe.
    /// </summary>
    internal sealed class ServiceSystemEvents : ISystemEvents
    {
        public event SessionSwitchEventHandler SessionSwitch;

        public event PowerModeChangedEventHandler PowerModeChanged;

        public void NotifySessionChanged(SessionSwitchReason reason)
        {
            SessionSwitch?.Invoke(this, new SessionSwitchEventArgs(reason));
        }

        public void NotifyPowerModeChanged(PowerModes mode)
        {
            PowerModeChanged?.Invoke(this, new PowerModeChangedEventArgs(mode));
        }
    }
}
