/*
 * Exposes the registered and publicly visible client lists and per-client settings from the eye
 * control service. It re-raises the interaction manager's client events with itself as the sender.
 * Service faults from these calls are turned into QuavaRiaException carrying the fault's detail
 * message.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client.Services
{
    public sealed class AllClientsSettingsManager : IAllClientsSettings
    {
        // Not readonly so that the internal Close method can release them.
        IInteractionManager _interactionManager;
        /// <summary>
        /// Both fields are set together in the constructor and cleared together in Close.
        /// </summary>
        IEyeControlService _eyeControlService;

        public event EventHandler<EventArgs> RegisteredClientsChanged;
        public event EventHandler<ClientSettingsChangedEventArgs> ClientSettingsChanged;

        public ReadOnlyCollection<string> RegisteredClients
        {
            get
            {
                try
                {
                    return _eyeControlService.RegisteredClients;
                }
                catch (FaultException<ServiceFaultDescriptor> exception)
                {
                    // Service faults are rethrown as QuavaRiaException carrying only the detail
                    // message; other exceptions pass through unchanged.
                    throw new QuavaRiaException(exception.Detail.Message);
                }
            }
        }

        public ReadOnlyCollection<string> PubliclyVisibleClients
        {
            get
            {
                try
                {
                    return _eyeControlService.PubliclyVisibleClients;
                }
                catch (FaultException<ServiceFaultDescriptor> exception)
                {
                    throw new QuavaRiaException(exception.Detail.Message);
                }
            }
        }

        /// <summary>
        /// Both dependencies are required. The constructor subscribes to the manager's events
        /// straight away, so events can arrive as soon as it returns.
        /// </summary>
        internal AllClientsSettingsManager(IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            if (interactionManager == null)
                throw new ArgumentNullException("interactionManager");

            if (eyeControlService == null)
                throw new ArgumentNullException("eyeControlService");

            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;

            _interactionManager.RegisteredClientsChanged += OnRegisteredClientsChanged;
            _interactionManager.ClientSettingsChanged += OnClientSettingsChanged;
        }

        internal void Close()
        {
            // The event subscriptions on the interaction manager are removed and the references
            // are dropped.
            if (_interactionManager != null)
            {
                _interactionManager.RegisteredClientsChanged -= OnRegisteredClientsChanged;
                _interactionManager.ClientSettingsChanged -= OnClientSettingsChanged;
            }

            _interactionManager = null;
            _eyeControlService = null;
        }

        public ClientSettings GetClientSettings(string clientName)
        {
            try
            {
                // The service data is wrapped in a ClientSettings. A client that is not publicly
                // visible is reported as null rather than as an error, so callers must check for
                // null.
                var clientSettings = new ClientSettings(_eyeControlService.GetClientSettings(clientName));
                return (clientSettings.PubliclyVisible) ? clientSettings : null;
            }
            catch (FaultException<ServiceFaultDescriptor> exception)
            {
                throw new QuavaRiaException(exception.Detail.Message);
            }
        }

        void OnRegisteredClientsChanged(object sender, EventArgs e)
        {
            var handler = RegisteredClientsChanged;

            if (handler != null)
                handler(this, new RegisteredClientsChangedEventArgs());
        }

        void OnClientSettingsChanged(object sender, ClientSettingsChangedEventArgs e)
        {
            var handler = ClientSettingsChanged;

            if (handler != null)
                handler(this, e);
        }
    }
}
