/*
 * Keeps the current Windows user name: it is read at construction and read again on every session
 * switch event.
 */
using System;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking
{
    public class UserNameProvider : IUserNameProvider
    {
        public UserNameProvider()
        {
            UserName = Environment.UserName;
            SystemEvents.SessionSwitch += SystemEventsOnSessionSwitch;
        }

        private void SystemEventsOnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            UserName = Environment.UserName;
            this.LogInfo($"Session switch event received, update current user name to {UserName}");
        }

        public string UserName { get; private set; }

        /// <summary>
        /// Detaches from the static SystemEvents, which otherwise keeps this instance referenced
        /// and updating.
        /// </summary>
        public void Dispose()
        {
            SystemEvents.SessionSwitch -= SystemEventsOnSessionSwitch;
        }
    }
}
