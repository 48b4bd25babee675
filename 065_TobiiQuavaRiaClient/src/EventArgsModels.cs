using System;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// The args of the event which notifies the client that the list of registered clients has changed on the server.
    /// </summary>
    public sealed class RegisteredClientsChangedEventArgs : EventArgs
    {                    
    }
    
    /// <summary>
    /// The args of the event which notifies the client that a client's settings has changed on the server.
    /// </summary>
    public sealed class ClientSettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The client whose settings has been changed.
        /// </summary>
        public string ClientName { get; private set; }

        /// <summary>
        /// Gets the global log level.
        /// </summary>
        /// <value>See <see cref="ClientSettings.GlobalLogLevel"/>.</value>
        public int GlobalLogLevel
        {
            // This property and the ones below read through Settings, so they throw
            // NullReferenceException if the args were built with null settings.
            get { return Settings.GlobalLogLevel; }
        }

        /// <summary>
        /// Gets a value indicating whether the client is publicly visible.
        /// </summary>
        /// <value>See <see cref="ClientSettings.PubliclyVisible"/>.</value>
        public bool PubliclyVisible
        {
            get { return Settings.PubliclyVisible; }
        }

        /// <summary>
        /// Gets a value indicating whether a client supports Windows Control.
        /// </summary>
        /// <value>See <see cref="ClientSettings.SupportsWindowsControl"/>.</value>
        public bool SupportsWindowsControl
        {
            get { return Settings.SupportsWindowsControl; }
        }

        /// <summary>
        /// Gets the settings belonging to the specified client.
        /// </summary>
        /// <value>The client settings.</value>
        /// <remarks>
        /// Use this to get client settings that are not exposed by any of the members of the <see cref="ClientSettingsChangedEventArgs"/> class.
        /// </remarks>
        public ClientSettings Settings { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientSettingsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="clientName">Name of the client.</param>
        /// <param name="settings">The settings.</param>
        public ClientSettingsChangedEventArgs(string clientName, ClientSettings settings)
        {
            // Neither argument is checked for null. The settings object is kept by reference and
            // is not copied.
            ClientName = clientName;
            Settings = settings;
        }
    }

    /// <summary>
    /// The args of the event which notifies the client that a user profile has been switched.
    /// </summary>
    public sealed class UserProfileSwitchedEventArgs : EventArgs
    {
        /// <summary>
        /// Name of the user profile which has been switched.
        /// </summary>
        public string CurrentUserProfileName { get; private set; }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfileSwitchedEventArgs"/> class.
        /// </summary>
        /// <param name="currentUserProfileName">Name of the current user profile.</param>
        public UserProfileSwitchedEventArgs(string currentUserProfileName)
        {
            // The name is stored as given, and null is accepted.
            CurrentUserProfileName = currentUserProfileName;
        }
    }
}
