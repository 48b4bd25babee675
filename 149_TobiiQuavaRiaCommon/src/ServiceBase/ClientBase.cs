/*
 * Wraps a WCF client proxy for TServiceContract. The proxy's binding and address are read once, at
 * construction, from the client endpoint configured for that contract. Callers reach the proxy
 * through the Channel property. Each read goes through EnsureChannel, which builds a proxy with
 * CreateChannel on first use and replaces it whenever the current one is Faulted. One
 * ChannelFactory is created lazily and reused for every replacement proxy. The proxy's Opened,
 * Closed and Faulted events are forwarded as StateChanged, and Dispose closes the proxy first and
 * then the factory.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    ///  Wrapper for the WCF proxy client.
    /// </summary>
    /// <typeparam name="TServiceContract">The contract of the service</typeparam>
    public abstract class ClientBase<TServiceContract> : IDisposable where TServiceContract : class
    {
        /// <summary>
        /// Occurs when state has changed to Closed, Opened or Faulted.
        /// </summary>
        public event EventHandler<CommunicationStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientBase&lt;TServiceContract&gt;"/>
        /// class using application service configuration.
        /// </summary>
        protected ClientBase() : this(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientBase&lt;TServiceContract&gt;"/>
        /// class using specific service configuration.
        /// </summary>
        protected ClientBase(Configuration configuration)
        {
            var helper = new ServiceModelConfigHelper(configuration);

            // Looks up the configured client endpoint by contract type. A null result means
            // configuration has none for this contract, so construction fails here instead of
            // leaving a client with no binding or address.
            var channel = helper.GetClientEndpoint(typeof(TServiceContract));

            if (null == channel)
            {
                throw new EndpointNotFoundException(String.Format("No client endpoint for contract '{0}' was found in configuration.", typeof(TServiceContract).Name));
            }

            // These readonly values stay fixed for the life of the instance and are used for every
            // proxy the factory builds.
            _binding = helper.GetClientBinding(channel);
            _address = helper.GetClientEndpointAddress(channel);
        }

        /// <summary>
        /// Gets the service contract use to communicate with the service.
        /// </summary>
        public TServiceContract Channel
        {
            get
            {
                // This read may swap in a new proxy after a fault, so a caller holding an earlier
                // proxy can be left with the faulted one; reading Channel again returns the
                // replacement.
                EnsureChannel();
                return _channel;
            }
        }

        #region Members

        readonly Binding _binding;
        readonly EndpointAddress _address;
        ChannelFactory<TServiceContract> _channelFactory;
        TServiceContract _channel;

        private bool _disposed;

        #endregion

        #region Protected Members

        protected Binding Binding
        {
            get { return _binding; }
        }

        protected EndpointAddress Endpoint
        {
            get { return _address; }
        }
        #endregion

        /// <summary>
        /// Creates a proxy for communicating with the service.
        /// </summary>
        /// <remarks>This is also used to re-create a new connection in case of exceptions.</remarks>
        protected virtual TServiceContract CreateChannel()
        {
            // The factory is created on the first call and kept, so recovering from a fault builds
            // a new proxy but not a new factory.
            if (null == _channelFactory)
            {
                _channelFactory = new ChannelFactory<TServiceContract>(_binding, _address);
            }

            return _channelFactory.CreateChannel();
        }

        protected virtual void OnStateChanged(CommunicationStateChangedEventArgs e)
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list if a subscriber detaches in between.
            var handler = StateChanged;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void EnsureChannel()
        {
            if (null == _channel || ((ICommunicationObject)_channel).State == CommunicationState.Faulted)
            {
                // Handlers are removed from the old proxy before Abort, so aborting it does not
                // raise a Closed StateChanged for a proxy that is being discarded.
                if (null != _channel)
                {
                    ((ICommunicationObject)_channel).Opened -= OnChannelOpened;
                    ((ICommunicationObject)_channel).Closed -= OnChannelClosed;
                    ((ICommunicationObject)_channel).Faulted -= OnChannelFaulted;
                    ((ICommunicationObject)_channel).Abort();
                }

                // The replacement is subscribed before Channel returns it, so its later Opened,
                // Closed or Faulted events reach StateChanged.
                _channel = CreateChannel();
                ((ICommunicationObject)_channel).Opened += OnChannelOpened;
                ((ICommunicationObject)_channel).Closed += OnChannelClosed;
                ((ICommunicationObject)_channel).Faulted += OnChannelFaulted;
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
            OnStateChanged(new CommunicationStateChangedEventArgs(CommunicationState.Faulted));
        }

        void OnChannelClosed(object sender, EventArgs e)
        {
            OnStateChanged(new CommunicationStateChangedEventArgs(CommunicationState.Closed));
        }

        void OnChannelOpened(object sender, EventArgs e)
        {
            OnStateChanged(new CommunicationStateChangedEventArgs(CommunicationState.Opened));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Work is done only on the explicit Dispose path. The flag is set first, so a second
            // call does nothing even if closing throws.
            if (!_disposed && disposing)
            {
                _disposed = true;

                if (null != _channel)
                {
                    // Close can throw, for example on a faulted channel, and Abort then tears the
                    // proxy down at once. The handlers are still attached, so subscribers may
                    // receive Closed here.
                    try
                    {
                        ((ICommunicationObject)_channel).Close();
                    }
                    catch
                    {
                        ((ICommunicationObject)_channel).Abort();
                    }

                    _channel = null;
                }

                if (null != _channelFactory)
                {
                    try
                    {
                        // The factory is closed after its proxy, with the same fallback from Close
                        // to Abort.
                        _channelFactory.Close();
                    }
                    catch
                    {
                        _channelFactory.Abort();
                    }

                    _channelFactory = null;
                }
            }
        }
    }
}
