using System;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// ClientPropertyStoreChanged event delegate
    /// </summary>
    public class ClientPropertyStoreChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="profileName">The name of the profile for which the client properties has been updated.</param>
        /// <param name="clientName">The name of the client for which the properties has been updated.</param>
        public ClientPropertyStoreChangedEventArgs(string profileName, string clientName)
        {
            // Both names are stored as given, with no null or empty check.
            UserProfileName = profileName;
            ClientName = clientName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the name of the user profile.
        /// </summary>
        public string UserProfileName { get; private set; }

        /// <summary>
        /// Returns the name of the client.
        /// </summary>
        public string ClientName { get; private set; }
        #endregion
    }
}
