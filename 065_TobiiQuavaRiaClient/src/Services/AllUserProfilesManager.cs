using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client.Services
{
    /// <summary>
    /// Class for all users profiles. With this class all profiles can be read, 
    /// modified and removed.
    /// Events can be registered to, these events are triggered on profile added, removed and modified.
    /// </summary>
    public sealed class AllUserProfilesManager : IAllUsersSettings
    {
        /// <summary>
        /// Name of the owning client; property store events for other clients are filtered out, and
        /// settings of other clients require public visibility.
        /// </summary>
        private readonly string _clientName;
        /// <summary>
        /// Cleared by Close. Unlike the current-profile manager, no method here checks it, so calls
        /// made after Close still reach the service.
        /// </summary>
        private IInteractionManager _interactionManager;
        private readonly IEyeControlService _eyeControlService;

        /// <summary>
        /// Profile added event. This event is invoked when a profile is added.
        /// </summary>
        public event EventHandler<UserProfileChangedEventArgs> ProfileAdded;

        /// <summary>
        /// Profile removed. This event is invoked when a profile is removed.
        /// </summary>
        public event EventHandler<UserProfileChangedEventArgs> ProfileRemoved;

        /// <summary>
        /// Profile changed event. This event is invoked when a profile is changed.
        /// </summary>
        public event EventHandler<UserProfileChangedEventArgs> ProfileModified;

        /// <summary>
        /// ClientInteractionSettingsChanged event. This event is raised when the interaction settings of a client is changed.
        /// </summary>
        public event EventHandler<ClientInteractionSettingsChangedEventArgs> ClientInteractionSettingsChanged;

        /// <summary>
        /// ClientPropertyStoreChanged event. This event is raised when the client's property store has been changed.
        /// </summary>
        public event EventHandler<ClientPropertyStoreChangedEventArgs> ClientPropertyStoreChanged;

        /// <summary>
        /// User Profile names getter.
        /// </summary>
        public ReadOnlyCollection<string> RegisteredProfiles
        {
            // Every call asks the service; nothing is cached in this class.
            get
            {
                try
                {
                    return _eyeControlService.UserProfileNames;
                }
                catch (FaultException<ServiceFaultDescriptor> ex)
                {
                    throw new QuavaRiaException(ex.Detail.Message);
                }
            }
        }

        /// <summary>
        /// Creates an instance of AllUserProfilesManager.
        /// </summary>
        internal AllUserProfilesManager(string clientName, IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            if (clientName == null)
                throw new ArgumentNullException("clientName");

            if (interactionManager == null)
                throw new ArgumentNullException("interactionManager");

            if (eyeControlService == null)
                throw new ArgumentNullException("eyeControlService");

            _clientName = clientName;
            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;

            // Profile switches are not subscribed here; this class only reports added, modified
            // and removed profiles.
            _interactionManager.UserProfileChanged += InteractionManager_UserProfileChanged;

            _interactionManager.ClientInteractionSettingsChanged += InteractionManager_ClientInteractionSettingsChanged;
            _interactionManager.ClientPropertyStoreChanged += InteractionManager_ClientPropertyStoreChanged;
        }

        /// <summary>
        /// Removes exactly the three handlers added in the constructor; calling it again is
        /// harmless.
        /// </summary>
        internal void Close()
        {
            if (_interactionManager != null)
            {
                _interactionManager.UserProfileChanged -= InteractionManager_UserProfileChanged;
                _interactionManager.ClientInteractionSettingsChanged -= InteractionManager_ClientInteractionSettingsChanged;
                _interactionManager.ClientPropertyStoreChanged -= InteractionManager_ClientPropertyStoreChanged;
                _interactionManager = null;
            }
        }

        /// <summary>
        /// Gets a specififed profile.
        /// </summary>
        /// <param name="userProfileName">The profile name.</param>
        /// <returns>The user profile.</returns>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.    </exception>
        public UserProfile GetProfile(string userProfileName)
        {
            try
            {
                // Each call builds a new UserProfile, so the caller can change it without
                // affecting anything stored.
                return new UserProfile(_eyeControlService.GetUserProfile(userProfileName));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Creates and adds a new profile.
        /// </summary>
        /// <param name="userProfileName">The profile name.</param>
        /// <param name="basedOn">The user profile to base the new profile on.</param>
        /// <returns>The created user profile.</returns>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if unable to create or add the profile.</exception>
        public UserProfile AddProfile(string userProfileName, string basedOn)
        {
            try
            {
                // The new profile is copied from the one named by basedOn. Failures reported by
                // the service, such as a duplicate name, reach the caller as QuavaRiaException.
                return new UserProfile(_eyeControlService.AddUserProfile(userProfileName, basedOn));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Removes an existing profile.
        /// </summary>
        /// <param name="userProfileName">The profile name.</param>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public void RemoveProfile(string userProfileName)
        {
            try
            {
                _eyeControlService.RemoveUserProfile(userProfileName);
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Updates a profile.
        /// </summary>
        /// <param name="userProfileName">The profile name.</param>
        /// <param name="settings">The new profile.</param>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public void UpdateProfile(string userProfileName, UserProfile settings)
        {
            try
            {
                // A null settings argument throws NullReferenceException here, not
                // QuavaRiaException.
                _eyeControlService.UpdateUserProfile(userProfileName, settings.ToServerType());
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Gets the settings for a specific client for a user.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="clientName">The name of the client, like "Tobii.EyeX.Client.exe".</param>
        /// <returns>The client settings for the specified user.</returns>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public InteractionSettings GetClientInteractionSettings(string userName, string clientName)
        {
            try
            {
                // The owning client may access its own settings; any other client must be publicly
                // visible.
                if (clientName != _clientName)
                {
                    var clientSettings = _eyeControlService.GetClientSettings(clientName);
                    if (!clientSettings.PubliclyVisible)
                    {
                        // Unlike the update method and the current-profile manager, reading a
                        // client that is not publicly visible returns null rather than throwing.
                        return null;
                    }
                }

                return new InteractionSettings(_eyeControlService.GetClientInteractionSettings(userName, clientName));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Updates the client settings for a specific client for a user.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="clientName">The name of the client, like "Tobii.EyeX.Client.exe".</param>
        /// <param name="settings">The updated settings.</param>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public void UpdateClientInteractionSettings(string userName, string clientName, InteractionSettings settings)
        {
            try
            {
                if (clientName != _clientName)
                {
                    var clientSettings = _eyeControlService.GetClientSettings(clientName);
                    if (!clientSettings.PubliclyVisible)
                    {
                        // This InvalidOperationException is not caught below, so it reaches the
                        // caller unwrapped.
                        throw new InvalidOperationException(String.Format("\"{0}\" is not publicly visible so it can't be updated with these settings.", clientName));
                    }
                }

                _eyeControlService.UpdateClientInteractionSettings(userName, clientName, settings.ToServerType());
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Gets the property store for a specific client for a specific user.
        /// </summary>
        /// <param name="profileName">The user profile name.</param>
        /// <returns>Property store</returns>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public ClientPropertyDictionary GetClientPropertyStore(string profileName)
        {
            try
            {
                // Unlike the settings methods, the property store has no client-visibility check.
                return new ClientPropertyDictionary(_eyeControlService.GetClientPropertyStore(profileName));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Updates the client's PropertyStore for a specific userProfile.
        /// </summary>
        /// <param name="profileName">The user profile name.</param>
        /// <param name="properties">The key-value dictionary with properties.</param>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public void UpdateClientPropertyStore(string profileName, ClientPropertyDictionary properties)
        {
            try
            {
                // The dictionary is copied into the service's collection type before it is sent.
                _eyeControlService.UpdateClientPropertyStore(profileName, new Tobii.QuavaRia.Common.Settings.ClientPropertyCollection(properties));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Gets the effective interaction settings for a specific client and user based on the configured settings for that user.
        /// </summary>
        /// <param name="userName">The user's name.</param>
        /// <param name="clientName">The name of the client, like "Tobii.EyeX.Client.exe".</param>
        /// <returns>The interaction settings.</returns>
        public InteractionSettings GetEffectiveInteractionSettings(string userName, string clientName)
        {
            // Start with default settings
            var settings = InteractionSettings.Default;

            // Apply current global profile interaction settings to default settings
            settings.OverrideBy(GetProfile(userName).InteractionSettings);

            // Apply current profile and specific client settings
            settings.OverrideBy(GetClientInteractionSettings(userName, clientName));

            // Order matters: defaults, then the user's profile settings, then client settings, so
            // the most specific value wins. If the client settings come back null (not publicly
            // visible), what happens depends on how OverrideBy treats null.
            return settings;
        }

        private void OnUserProfileChanged(UserProfileChangedEventArgs e)
        {
            // Each change type goes to exactly one event. A change type that matches none of the
            // three is dropped without any error.
            if (e.ChangeType == UserProfileChangeType.Added && ProfileAdded != null)
            {
                // Sender is null for the profile events, unlike the settings and property store
                // events, which pass this.
                ProfileAdded.Invoke(null, e);
            }
            else if (e.ChangeType == UserProfileChangeType.Modified && ProfileModified != null)
            {
                ProfileModified.Invoke(null, e);
            }
            else if (e.ChangeType == UserProfileChangeType.Removed && ProfileRemoved != null)
            {
                ProfileRemoved.Invoke(null, e);
            }
        }

        private void InteractionManager_UserProfileChanged(object sender, UserProfileChangedEventArgs e)
        {
            OnUserProfileChanged(e);
        }

        private void OnClientInteractionSettingsChanged(ClientInteractionSettingsChangedEventArgs e)
        {
            // The handler is copied to a local first so that an unsubscribe between the check and
            // the call cannot cause a NullReferenceException.
            EventHandler<ClientInteractionSettingsChangedEventArgs> handler = ClientInteractionSettingsChanged;
            if (handler != null)
                handler(this, e);
        }

        private void OnClientPropertyStoreChanged(ClientPropertyStoreChangedEventArgs e)
        {
            // Property store changes are passed on for every profile, but only for the owning
            // client.
            if (_clientName == e.ClientName)
            {
                EventHandler<ClientPropertyStoreChangedEventArgs> handler = ClientPropertyStoreChanged;
                if (handler != null)
                    handler(this, e);
            }
        }

        private void InteractionManager_ClientInteractionSettingsChanged(object sender, ClientInteractionSettingsChangedEventArgs e)
        {
            // Settings changes are passed on for every user and every client, with no filtering.
            OnClientInteractionSettingsChanged(e);
        }

        private void InteractionManager_ClientPropertyStoreChanged(object sender, ClientPropertyStoreChangedEventArgs e)
        {
            OnClientPropertyStoreChanged(e);
        }
    }
}
