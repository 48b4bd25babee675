using System;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Manages persistent storage of client settings and user profiles on the server.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Unlike EyeTracker, a second Init here throws, and every accessor reports that it is not
        /// initialized with ObjectDisposedException rather than InvalidOperationException.
        /// </summary>
        private static bool _initialized;
        private static CurrentClientSettingsManager _currentClient;
        private static AllClientsSettingsManager _allClients;
        private static CurrentUserProfileManager _currentUser;
        private static AllUserProfilesManager _allUsers;
        private static IServerSettings _serverSettings;

        /// <summary>
        /// Gets the object for managing settings for the current client.
        /// </summary>
        /// <value>The object for managing settings for the current client.</value>
        public static ICurrentClientSettings CurrentClient
        {
            // Each accessor checks the shared flag, so all five managers become available and
            // unavailable together.
            get
            {
                if (!_initialized)
                {
                    throw new ObjectDisposedException("CurrentClient", "Settings management for the current client has not been initialized or has been disposed.");
                }
                return _currentClient;
            }
        }

        /// <summary>
        /// Gets the object for managing settings for all clients.
        /// </summary>
        /// <value>The object for managing settings for all clients.</value>
        public static IAllClientsSettings AllClients
        {
            get
            {
                if (!_initialized)
                {
                    throw new ObjectDisposedException("AllClients", "Settings management for all clients has not been initialized or has been disposed.");
                }
                return _allClients;
            }
        }

        /// <summary>
        /// Gets the object for managing the current user profile.
        /// </summary>
        /// <value>The object for managing the current user profile.</value>
        public static ICurrentUserSettings CurrentUser
        {
            get
            {
                if (!_initialized)
                {
                    throw new ObjectDisposedException("CurrentUser", "Profile management for the current user has not been initialized or has been disposed.");
                }
                return _currentUser;
            }
        }
         
        /// <summary>
        /// Gets the object for managing all user profiles.
        /// </summary>
        /// <value>The object for managing all user profiles.</value>
        public static IAllUsersSettings AllUsers
        {
            get
            {
                if (!_initialized)
                {
                    throw new ObjectDisposedException("AllUsers", "Profile management for all users has not been initialized or has been disposed.");
                }
                return _allUsers;
            }
        }

        /// <summary>
        /// Gets the object for managing the server settings.
        /// </summary>
        /// <value>The object for managing the server settings.</value>
        public static IServerSettings ServerSettings
        {
            get
            {
                if (!_initialized)
                {
                    throw new ObjectDisposedException("ServerSettings", "Server settings has not been initialized or has been disposed.");
                }
                return _serverSettings;
            }
        }

        /// <summary>
        /// Initializes the specified client name.
        /// </summary>
        /// <param name="clientName">Name of the client.</param>
        /// <param name="interactionManager">The interaction manager.</param>
        /// <param name="eyeControlService">The eye control service.</param>
        internal static void Init(string clientName, IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            // Calling Init twice is rejected so that live managers are not replaced without being
            // closed. Close has to run before Init can succeed again.
            if (_initialized)
            {
                throw new InvalidOperationException("Settings has already been initialized.");
            }
            // The managers are created in this order. If a constructor throws, the ones already
            // created stay in their fields while _initialized stays false, so a retry builds new
            // instances.
            _currentClient = new CurrentClientSettingsManager(clientName, interactionManager, eyeControlService);
            _allClients = new AllClientsSettingsManager(interactionManager, eyeControlService);
            _currentUser = new CurrentUserProfileManager(clientName, interactionManager, eyeControlService);
            _allUsers = new AllUserProfilesManager(clientName, interactionManager, eyeControlService);
            _serverSettings = new ServerSettingsManager(interactionManager, eyeControlService);
            // The flag is set only after every manager has been created, so the accessors never
            // return a manager that is still null.
            _initialized = true;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        internal static void Close()
        {
            // Close throws when Settings is not initialized, so a second Close fails instead of
            // being ignored.
            if (_initialized)
            {
                // Each manager is closed and then its reference cleared, one at a time. If a Close
                // call throws, the managers after it stay open and the flag stays true.
                _currentClient.Close();
                _currentClient = null;
                _allClients.Close();
                _allClients = null;
                _currentUser.Close();
                _currentUser = null;
                _allUsers.Close();
                _allUsers = null;
                // The flag is cleared last, after the managers above have been closed.
                _initialized = false;
            }
            else
            {
                throw new ObjectDisposedException("Settings", "Settings has not been initialized or has been disposed.");
            }
        }
    }
}
