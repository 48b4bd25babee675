using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// ClientSettingsChanged event delegate
    /// </summary>
    [DataContract]
    public class ClientInteractionSettingsChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userProfile">The name of the user profile for which the client settings has changed.</param>
        /// <param name="clientName">The name of the client the user profile uses.</param>
        public ClientInteractionSettingsChangedEventArgs(string userProfile, string clientName)
        {
            // Both names are stored as given; null is accepted.
            UserProfileName = userProfile;
            ClientName = clientName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the name of the client.
        /// </summary>
        [DataMember]
        public string ClientName { get; private set; }

        /// <summary>
        /// Returns the name of the user profile.
        /// </summary>
        [DataMember]
        public string UserProfileName { get; private set; }
        #endregion
    }
}
