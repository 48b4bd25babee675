using System;
using System.Configuration;
using System.ServiceModel;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Generic duplex client base.
    /// </summary>
    /// <typeparam name="TServiceContract">The type of the service contract assocated with this client.</typeparam>
    public abstract class DuplexClientBase<TServiceContract> : ClientBase<TServiceContract> where TServiceContract : class
    {
        // sharing of duplex channel factory is important for performance as creating channel factories incurs a big performance hit
        private DuplexChannelFactory<TServiceContract> _channelFactory;
        /// <summary>
        /// Object whose methods receive server callbacks; it is fixed at construction and shared by
        /// every channel the factory creates.
        /// </summary>
        private readonly Object _callbackInstance;

        /// <summary>
        /// Constructor. 
        /// Initializes a new DuplexClientBase. Opens the user level configuration and uses it to configure the client base.
        /// </summary>
        protected DuplexClientBase()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor. Initializes a new DuplexClientBase. Opens the user level configuration and uses it to configure the client base.
        /// </summary>
        /// <param name="callbackInstance"></param>
        protected DuplexClientBase(Object callbackInstance)
            : this(callbackInstance, ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None))
        {
        }

        /// <summary>
        /// Constructor. 
        /// Initializes a new instance associated with the DuplexClientBase class.
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="configuration">The configuration used to retrieve service model information.</param>
        protected DuplexClientBase(Object callbackInstance, Configuration configuration)
            : base(configuration)
        {
            // With no callback object given, the client itself receives callbacks, so a derived
            // class can implement the callback contract directly.
            _callbackInstance = callbackInstance ?? this;
        }

        /// <summary>
        /// The callback instance.
        /// </summary>
        protected Object CallbackInstance
        {
            get { return _callbackInstance; }
        }

        /// <summary>
        /// Create channel to server.
        /// </summary>
        protected override TServiceContract CreateChannel()
        {
            // The factory is built once on first use and reused for later channels, because
            // building a channel factory is expensive. Binding and Endpoint are read only at that
            // moment.
            if (_channelFactory == null)
            {
                _channelFactory = new DuplexChannelFactory<TServiceContract>(_callbackInstance, Binding, Endpoint);
            }

            // Each call opens a new channel from the shared factory, all with the same callback
            // instance.
            return _channelFactory.CreateChannel();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && null != _channelFactory)
            {
                try
                {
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
