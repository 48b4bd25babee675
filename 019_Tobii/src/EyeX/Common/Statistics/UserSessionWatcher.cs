/*
 * Turns Windows session-switch notifications into a plain UserSessionChanged event that is raised
 * only when a user logs on. The constructor subscribes to the system-wide event and Dispose
 * unsubscribes from it.
 */
using System;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common.Statistics
{
    public interface IUserSessionWatcher : IDisposable
    {
        event EventHandler UserSessionChanged;
    }

    public class UserSessionWatcher : IUserSessionWatcher
    {
        public event EventHandler UserSessionChanged;

        public UserSessionWatcher()
        {
            SystemEvents.SessionSwitch += SystemEventsOnSessionSwitch;
        }

        private void SystemEventsOnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Lock, unlock, remote connect and every other switch reason are ignored.
            if (e.Reason == SessionSwitchReason.SessionLogon)
            {
                this.LogInfo("Session switch logon event received, update current consent");
                // Handlers receive null event args and get no details about the session.
                UserSessionChanged?.Invoke(this, null);
            }
        }

        public void Dispose()
        {
            SystemEvents.SessionSwitch -= SystemEventsOnSessionSwitch;
        }
    }
}
