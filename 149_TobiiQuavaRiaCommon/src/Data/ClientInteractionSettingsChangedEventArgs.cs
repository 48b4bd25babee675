using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Describes and active user profile change for a client application.
    /// </summary>
    [DataContract]
    public class ClientInteractionSettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userProfile">The new user profile.Can be null.</param>
        /// <param name="clientName">The client application name.</param>
        public ClientInteractionSettingsChangedEventArgs(string userProfile, string clientName)
        {
            // Null means no profile is active; it is stored unchanged.
            UserProfileName = userProfile;
            // The client name is not validated and may be null.
            ClientName = clientName;
        }
        /// <summary>
        /// Gets the client application name.
        /// </summary>
        [DataMember]
        public string ClientName { get; private set; }
        /// <summary>
        /// Gets the new user profile name.
        /// Can be null.
        /// </summary>
        [DataMember]
        public string UserProfileName { get; private set; }
    }
}
