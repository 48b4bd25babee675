using System;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Represents the event arguments for when ServerSettings are changed
    /// </summary>
    public class ServerSettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new server settings which was just set
        /// </summary>
        public ServerSettings ServerSettings;

        /// <summary>
        /// The parameterized constructor
        /// </summary>
        /// <param name="serverSettings">The new server settings</param>
        public ServerSettingsChangedEventArgs(ServerSettings serverSettings)
        {
            // The instance is stored by reference; the field is public, so handlers can replace
            // it.
            ServerSettings = serverSettings;
        }
    }
}
