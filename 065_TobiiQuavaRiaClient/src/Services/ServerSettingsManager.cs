/*
 * Wraps the eye control service for reading and writing the global server settings, converting
 * between the client's ServerSettings and the service type. It also forwards the interaction
 * manager's ServerSettingsChanged event with itself as the sender.
 */
using System;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client.Services
{
    public class ServerSettingsManager : IServerSettings
    {
        IInteractionManager _interactionManager;

        readonly IEyeControlService _eyeControlService;

        /// <summary>
        /// This event notifies the interactor about changes to the 
        /// global server settings
        /// </summary>
        public event EventHandler<ServerSettingsChangedEventArgs> ServerSettingsChanged;


        /// <summary>
        /// Internally used constructor
        /// </summary>
        internal ServerSettingsManager(IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            if (interactionManager == null)
                throw new ArgumentNullException("interactionManager");

            if (eyeControlService == null)
                throw new ArgumentNullException("eyeControlService");

            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;

            // The subscription is made at construction, and no member of this class removes it.
            _interactionManager.ServerSettingsChanged += InteractionManagerOnServerSettingsChanged;
        }

        public ServerSettings GetServerSettings()
        {
            return new ServerSettings(_eyeControlService.GetServerSettings());
        }

        public void UpdateServerSettings(ServerSettings serverSettings)
        {
            // Settings pass through ToServerType before reaching the service; nothing is checked
            // here.
            _eyeControlService.UpdateServerSettings(serverSettings.ToServerType());
        }

        #region Internal code

        void InteractionManagerOnServerSettingsChanged(object sender, ServerSettingsChangedEventArgs e)
        {
            // Nothing happens when no handler is attached; otherwise the received args are
            // forwarded unchanged.
            if (ServerSettingsChanged != null)
            {
                ServerSettingsChanged(this, e);
            }
        }
        #endregion
    }
}
