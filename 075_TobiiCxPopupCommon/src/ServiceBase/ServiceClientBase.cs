using System;
using System.Configuration;
using System.ServiceModel;
using Tobii.Cx.Popup.Common.Utilities;

namespace Tobii.Cx.Popup.Common.ServiceBase
{
    /// <summary>
    /// A client of one of the update server's services. Its binding and address come from the
    /// client endpoint for the contract in this library's own configuration file
    /// (Tobii.Cx.Popup.Common.dll.config), so every program using the library reaches the same
    /// server.
    /// </summary>
    public abstract class ServiceClientBase<TChannel> : ClientBase<TChannel>, IDisposable where TChannel : class
    {
        private static readonly ServiceModelConfigHelper ConfigHelper =
            new ServiceModelConfigHelper(ConfigurationManager.OpenExeConfiguration(typeof(ServiceClientBase<>).Assembly.Location));

        protected ServiceClientBase()
            : base(ConfigHelper.GetClientBinding(Endpoint()), ConfigHelper.GetClientEndpointAddress(Endpoint()))
        {
        }

        public new TChannel Channel
        {
            get { return base.Channel; }
        }

        private static System.ServiceModel.Configuration.ChannelEndpointElement Endpoint()
        {
            var endpoint = ConfigHelper.GetClientEndpoint(typeof(TChannel));
            if (endpoint == null)
            {
                throw new InvalidOperationException("No client endpoint for " + typeof(TChannel).FullName + " is configured.");
            }

            return endpoint;
        }

        /// <summary>
        /// Closes the connection, or aborts it when it is faulted or closing fails.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (State == CommunicationState.Faulted)
                {
                    Abort();
                }
                else
                {
                    Close();
                }
            }
            catch (CommunicationException)
            {
                Abort();
            }
            catch (TimeoutException)
            {
                Abort();
            }
        }
    }
}
