using System;
using System.ServiceModel;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client.Services
{
    /// <summary>
    /// Class for the current users profile. With this class the current profile can be read, 
    /// modified and removed. Provides events for discovering external changes to the profile.
    /// </summary>
    public sealed class CurrentUserProfileManager : ICurrentUserSettings
    {
        /// <summary>
        /// Name of the owning client; a request for any other client name must first pass the
        /// publicly-visible check.
        /// </summary>
        private readonly string _clientName;
        /// <summary>
        /// Set to null by Close, and a null value makes every cached read throw
        /// InvalidOperationException.
        /// </summary>
        private IInteractionManager _interactionManager;
        private readonly IEyeControlService _eyeControlService;
        /// <summary>
        /// Cached profile, filled lazily from the service and dropped whenever the profile may have
        /// changed, so null always means "fetch again".
        /// </summary>
        private UserProfile _profileCache;
        /// <summary>
        /// Cached current profile name; also refreshed straight from switch events without a
        /// service call.
        /// </summary>
        private string _nameCache;

        /// <summary>
        /// UserProfileSwitched event. This event is raised when the profile is switched, to another existing or a new profile. 
        /// </summary>
        public event EventHandler<UserProfileSwitchedEventArgs> UserProfileSwitched;

        /// <summary>
        /// Profile changed event. This event is raised when external event changes the interaction settings.
        /// </summary>
        public event EventHandler<UserProfileChangedEventArgs> UserProfileChanged;

        /// <summary>
        /// ClientInteractionSettingsChanged event. This event is raised when the interaction settings of a client is changed.
        /// </summary>
        public event EventHandler<ClientInteractionSettingsChangedEventArgs> ClientInteractionSettingsChanged;

        /// <summary>
        /// ClientPropertyStoreChanged event. This event is raised when the client's property store has been changed.
        /// </summary>
        public event EventHandler<ClientPropertyStoreChangedEventArgs> ClientPropertyStoreChanged;

        /// <summary>
        /// User profile name getter.
        /// </summary>
        public string Name
        {
            // Every per-profile operation reads the name through this getter, so after Close they
            // all throw InvalidOperationException instead of reaching the service.
            get
            {
                EnsureNameCacheIsValid();
                return _nameCache;
            }
        }

        /// <summary>
        /// Creates an instance of CurrentUserProfileManager.
        /// </summary>
        internal CurrentUserProfileManager(string clientName, IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            // All three dependencies are required; the constructor subscribes to the interaction
            // manager right away, so a null would fail there otherwise.
            if (clientName == null)
                throw new ArgumentNullException("clientName");

            if (interactionManager == null)
                throw new ArgumentNullException("interactionManager");

            if (eyeControlService == null)
                throw new ArgumentNullException("eyeControlService");

            _clientName = clientName;
            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;

            // Subscribing here lets the caches be invalidated on external changes; Close removes
            // exactly these four handlers and must stay in step with this list.
            _interactionManager.UserProfileSwitched += InteractionManager_UserProfileSwitched;
            _interactionManager.UserProfileChanged += InteractionManager_UserProfileChanged;
            _interactionManager.ClientInteractionSettingsChanged += InteractionManager_ClientInteractionSettingsChanged;
            _interactionManager.ClientPropertyStoreChanged += InteractionManager_ClientPropertyStoreChanged;
        }

        /// <summary>
        /// Unsubscribes so the interaction manager no longer keeps this instance alive or calls
        /// into it. Calling it twice is harmless because of the null check.
        /// </summary>
        internal void Close()
        {
            if (_interactionManager != null)
            {
                _interactionManager.UserProfileSwitched -= InteractionManager_UserProfileSwitched;
                _interactionManager.UserProfileChanged -= InteractionManager_UserProfileChanged;
                _interactionManager.ClientInteractionSettingsChanged -= InteractionManager_ClientInteractionSettingsChanged;
                _interactionManager.ClientPropertyStoreChanged -= InteractionManager_ClientPropertyStoreChanged;
                _interactionManager = null;
            }

            // Clearing the caches after Close means a later read cannot return old data; it fails
            // in EnsureNameCacheIsValid or EnsureProfileCacheIsValid instead.
            _nameCache = null;
            _profileCache = null;
        }

        /// <summary>
        /// Switches to the profile with the specified user prifile name.
        /// </summary>
        /// <param name="userProfileName">The user profile name of the profile to switch to.</param>
        /// <exception cref="QuavaRiaException">Thrown if the specified profile is invalid.</exception>
        public void SwitchTo(string userProfileName)
        {
            // Remove local cached values to prevent stale data.
            _nameCache = null;
            // Both caches are cleared before the service call, so even a failed switch forces the
            // next read to ask the service.
            _profileCache = null;

            try
            {
                // Setting this property is what actually switches the profile. The switched event
                // arrives later through the interaction manager and refills the name cache.
                _eyeControlService.CurrentUserProfileName = userProfileName;
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                // Service faults become QuavaRiaException carrying only the fault message; every
                // service call in both classes follows this rule.
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <returns>The user profile.</returns>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public UserProfile GetProfile()
        {
            // Throws InvalidOperationException after Close; otherwise the cache is non-null from
            // here on.
            EnsureProfileCacheIsValid();

            // A clone is returned, so changes made by the caller cannot alter the cache; updates
            // must go through UpdateProfile.
            return (UserProfile)_profileCache.Clone();
        }

        /// <summary>
        /// Updates the profile.
        /// </summary>
        /// <param name="profile">The new user profile.</param>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public void UpdateProfile(UserProfile profile)
        {
            // Invalidate cache.
            _profileCache = null;

            // The cache was already dropped above, so a failed update still makes the next
            // GetProfile reload from the service.
            try
            {
                // Reading Name may itself call the service and throw QuavaRiaException. A null
                // profile throws NullReferenceException here, not QuavaRiaException.
                _eyeControlService.UpdateUserProfile(Name, profile.ToServerType());
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Gets the settings for a client for the current profile.
        /// </summary>
        /// <param name="clientName">The name of the client, like "Tobii.EyeX.Client.exe".</param>
        /// <returns>The interaction settings.</returns>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public InteractionSettings GetClientInteractionSettings(string clientName)
        {
            try
            {
                // The owning client may always read its own settings; any other client must be
                // marked publicly visible.
                if (clientName != _clientName)
                {
                    var clientSettings = _eyeControlService.GetClientSettings(clientName);
                    if (!clientSettings.PubliclyVisible)
                    {
                        // This InvalidOperationException is not caught below, so it reaches the
                        // caller unwrapped.
                        throw new InvalidOperationException(String.Format("\"{0}\" is not publicly visible so its settings can't be accessed.", clientName));
                    }
                }

                // The settings are read for whichever profile is current at the time of the call.
                return new InteractionSettings(_eyeControlService.GetClientInteractionSettings(Name, clientName));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Updates the client settings for a specific client for the current profile.
        /// The current user does not have be invoked in order to invoke this method.
        /// </summary>
        /// <param name="clientName">The name of the client, like "Tobii.EyeX.Client.exe".</param>
        /// <param name="settings">The new user settings.</param>
        /// <exception cref="InvalidOperationException">Thrown if no user is available.</exception>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public void UpdateClientInteractionSettings(string clientName, InteractionSettings settings)
        {
            try
            {
                // Same visibility rule as for reading: a client that is not publicly visible
                // cannot be written to by another client.
                if (clientName != _clientName)
                {
                    var clientSettings = _eyeControlService.GetClientSettings(clientName);
                    if (!clientSettings.PubliclyVisible)
                    {
                        throw new InvalidOperationException(String.Format("\"{0}\" is not publicly visible so it can't be updated with these settings.", clientName));
                    }
                }

                _eyeControlService.UpdateClientInteractionSettings(Name, clientName, settings.ToServerType());
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Gets the client's property store for the current user.
        /// The current user does not have to be invoked in order to invoke this method.
        /// </summary>
        /// <returns>Client's property dictionary</returns>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public ClientPropertyDictionary GetClientPropertyStore()
        {
            try
            {
                // The profile name is read once, so the whole request is made against one profile
                // even if a switch happens during the call.
                var currentProfileName = Name;
                // Only the profile name is sent, with no client name, so the store returned is
                // presumably the service's store for this connection.
                return new ClientPropertyDictionary(_eyeControlService.GetClientPropertyStore(currentProfileName));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }

        /// <summary>
        /// Updates the PropertyStore for a specific client and the current user.
        /// The current user does not have to be invoked in order to invoke this method.
        /// </summary>
        /// <param name="properties">  The client's properties</param>
        /// <exception cref="QuavaRiaException">Thrown if no Tobii service is available.</exception>
        public void UpdateClientPropertyStore(ClientPropertyDictionary properties)
        {
            try
            {
                var currentProfileName = Name;
                // The dictionary is copied into the service's collection type before it is sent.
                _eyeControlService.UpdateClientPropertyStore(currentProfileName, new Tobii.QuavaRia.Common.Settings.ClientPropertyCollection(properties));
            }
            catch (FaultException<ServiceFaultDescriptor> ex)
            {
                throw new QuavaRiaException(ex.Detail.Message);
            }
        }


        /// <summary>
        /// Gets the effective interaction settings for a specific client based on the settings configured for the current user.
        /// The current user does not have to be invoked in order to invoke this method.
        /// </summary>
        /// <param name="clientName">The name of the client, like "Tobii.EyeX.Client.exe".</param>
        /// <returns>The interaction settings.</returns>
        public InteractionSettings GetEffectiveInteractionSettings(string clientName)
        {
            // Start with default settings
            var settings = InteractionSettings.Default;

            // Apply current global profile interaction settings to default settings
            settings.OverrideBy(GetProfile().InteractionSettings);

            // Apply current profile and specific client settings
            settings.OverrideBy(GetClientInteractionSettings(clientName));

            // Order matters: defaults, then profile-wide settings, then client-specific settings,
            // so the most specific non-overridden value wins. Can throw InvalidOperationException
            // when the client is not publicly visible.
            return settings;
        }

        /// <summary>
        /// Checks that the manager is still open, then loads the name on first use.
        /// </summary>
        private void EnsureNameCacheIsValid()
        {
            if (_interactionManager == null)
                throw new InvalidOperationException("UserProfileManager must be initialized before use.");

            if (_nameCache == null)
            {
                try
                {
                    _nameCache = _eyeControlService.CurrentUserProfileName;
                }
                catch (FaultException<ServiceFaultDescriptor> ex)
                {
                    throw new QuavaRiaException(ex.Detail.Message);
                }
            }
        }

        /// <summary>
        /// Same rule as the name cache, but for the full profile object.
        /// </summary>
        private void EnsureProfileCacheIsValid()
        {
            if (_interactionManager == null)
                throw new InvalidOperationException("UserProfileManager must be initialized before use.");

            if (_profileCache == null)
            {
                try
                {
                    _profileCache = new UserProfile(_eyeControlService.CurrentUserProfile);
                }
                catch (FaultException<ServiceFaultDescriptor> ex)
                {
                    throw new QuavaRiaException(ex.Detail.Message);
                }
            }
        }

        /// <summary>
        /// The new name comes from the event, so no extra service call is made. The profile cache
        /// is dropped because it belongs to the old profile.
        /// </summary>
        private void InteractionManager_UserProfileSwitched(object sender, UserProfileSwitchedEventArgs e)
        {
            _profileCache = null;
            _nameCache = e.CurrentUserProfileName;
            // Raised after the caches are updated, so handlers that read Name or GetProfile see
            // the new profile.
            OnUserProfileSwitched();
        }

        private void InteractionManager_UserProfileChanged(object sender, UserProfileChangedEventArgs e)
        {
            // Only changes to the current profile are passed on. Name may call the service, and
            // after Close it throws InvalidOperationException from inside this handler.
            if (Name.Equals(e.UserProfileName))
            {
                _profileCache = null;
                OnProfileChanged(e);
            }
        }

        private void InteractionManager_ClientInteractionSettingsChanged(object sender, ClientInteractionSettingsChangedEventArgs e)
        {
            // Settings changes for other profiles are ignored.
            if (e.UserProfileName == Name)
                OnClientInteractionSettingsChanged(e);
        }

        private void InteractionManager_ClientPropertyStoreChanged(object sender, ClientPropertyStoreChangedEventArgs e)
        {
            // A property store change is passed on only for this client in the current profile.
            if (e.UserProfileName == Name && e.ClientName == _clientName)
                OnClientPropertyStoreChanged(e);
        }

        private void OnUserProfileSwitched()
        {
            // The handler is copied to a local first so that an unsubscribe between the check and
            // the call cannot cause a NullReferenceException.
            EventHandler<UserProfileSwitchedEventArgs> handler = UserProfileSwitched;
            if (handler != null)
                handler(this, new UserProfileSwitchedEventArgs(Name));
        }

        private void OnProfileChanged(UserProfileChangedEventArgs e)
        {
            EventHandler<UserProfileChangedEventArgs> handler = UserProfileChanged;
            if (handler != null)
                handler(this, e);
        }

        private void OnClientInteractionSettingsChanged(ClientInteractionSettingsChangedEventArgs e)
        {
            EventHandler<ClientInteractionSettingsChangedEventArgs> handler = ClientInteractionSettingsChanged;
            if (handler != null)
                handler(this, e);
        }

        private void OnClientPropertyStoreChanged(ClientPropertyStoreChangedEventArgs e)
        {
            EventHandler<ClientPropertyStoreChangedEventArgs> handler = ClientPropertyStoreChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
