/*
 * Keeps a cached copy of one named client's settings. The copy is loaded lazily from the
 * eye-control service and replaced whenever the interaction manager raises a settings-change event
 * carrying that same client name. GetSettings fills the cache on first use and returns clones, so
 * callers never hold the cached object. UpdateSettings drops the cache before sending new
 * settings, so the next read reloads them or a later change event refills the cache. Close unhooks
 * the event and clears the cache, after which GetSettings throws. Service faults come back as
 * QuavaRiaException carrying only the fault's message.
 */
using System;
using System.ServiceModel;
using Tobii.QuavaRia.Common.ServiceContracts;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Client.Services
{
    /// <summary>
    /// Class for management of the current client's settings.
    /// </summary>
    public sealed class CurrentClientSettingsManager : ICurrentClientSettings
    {
        #region Variables
        /// <summary>
        /// Serves both as the key for filtering change events and as the argument of every service
        /// call.
        /// </summary>
        private readonly string _clientName;
        /// <summary>
        /// Not readonly because Close sets it to null, and EnsureCacheIsValid treats null as the
        /// closed state.
        /// </summary>
        private IInteractionManager _interactionManager;
        private readonly IEyeControlService _eyeControlService;
        /// <summary>
        /// Null means the next GetSettings must ask the service again.
        /// </summary>
        private ClientSettings _clientSettingsCache;
        #endregion
        #region Event
        /// <summary>
        /// Occurs when the client settings have been changed.
        /// </summary>
        public event EventHandler<ClientSettingsChangedEventArgs> SettingsChanged;
        #endregion
        #region Constructors

        internal CurrentClientSettingsManager(string clientName, IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            if (clientName == null) { throw new ArgumentNullException("clientName"); }
            if (interactionManager == null) { throw new ArgumentNullException("interactionManager"); }
            if (eyeControlService == null) { throw new ArgumentNullException("eyeControlService"); }
            _clientName = clientName;
            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;

            // The subscription lasts until Close runs; until then the interaction manager's event
            // keeps a reference to this instance.
            _interactionManager.ClientSettingsChanged += OnInteractionManagerSettingsChanged;
        }
        #endregion
        #region Disconnection

        internal void Close()
        {
            if (_interactionManager != null)
            {
                _interactionManager.ClientSettingsChanged -= OnInteractionManagerSettingsChanged;
                _interactionManager = null;
            }
            // Clearing the cache as well means a later read cannot return stale data even if the
            // closed check were passed.
            _clientSettingsCache = null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the client settings.
        /// </summary>
        public ClientSettings GetSettings()
        {
            EnsureCacheIsValid();
            // EnsureCacheIsValid either leaves a non-null cache or throws, so the clone here
            // always has a source.
            return (ClientSettings)_clientSettingsCache.Clone();
        }
        /// <summary>
        /// Updates the settings.
        /// </summary>
        public void UpdateSettings(ClientSettings settings)
        {
            // Cleared before the call, so the cache is discarded even when the service call throws
            // and the next read fetches fresh values.
            _clientSettingsCache = null;
            try
            {
                _eyeControlService.UpdateClientSettings(_clientName, settings.ToServerType());
            }
            catch (FaultException<ServiceFaultDescriptor> faultEx)
            {
                // Only the detail's message is kept; the fault is not attached as an inner
                // exception.
                throw new QuavaRiaException(faultEx.Detail.Message);
            }

        }

        #endregion
        #region Private methods
        private void EnsureCacheIsValid()
        {
            if (_interactionManager == null)
            {
                throw new InvalidOperationException("SingleClientSettingsManager must be initialized before use.");
            }
            if (_clientSettingsCache == null)
            {
                try
                {
                    // The service result is wrapped in a new ClientSettings before it is stored.
                    _clientSettingsCache = new ClientSettings(_eyeControlService.GetClientSettings(_clientName));
                }
                catch (FaultException<ServiceFaultDescriptor> faultEx)
                {
                    throw new QuavaRiaException(faultEx.Detail.Message);
                }

            }
        }

        private void OnInteractionManagerSettingsChanged(object sender, ClientSettingsChangedEventArgs args)
        {
            // The event is raised for any client; string.Equals is ordinal and case-sensitive, so
            // "A" and "a" count as different clients, and a null name in the args never matches.
            if (_clientName.Equals(args.ClientName))
            {
                // Stores the event's own object, then raises SettingsChanged with a clone so
                // subscribers cannot alter the cache.
                _clientSettingsCache = args.Settings;
                OnSettingsChanged(new ClientSettingsChangedEventArgs(args.ClientName, (ClientSettings)_clientSettingsCache.Clone()));
            }
        }

        private void OnSettingsChanged(ClientSettingsChangedEventArgs e)
        {
            // Copying the delegate to a local keeps an unsubscribe on another thread between the
            // null check and the call from causing a null invocation; the sender passed is null.
            var handler = SettingsChanged;
            if (handler != null) handler(null, e);
        }
        #endregion
    }
}
