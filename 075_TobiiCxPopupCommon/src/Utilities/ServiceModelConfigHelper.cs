using System.Configuration;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Helper class that locates client endpoints, contracts and bindings in the specified configuration. 
    /// </summary>
    public class ServiceModelConfigHelper
    {
        readonly ServiceModelSectionGroup _serviceModel;

        public ServiceModelConfigHelper(System.Configuration.Configuration configuration)
        {
            _serviceModel = (ServiceModelSectionGroup) configuration.SectionGroups["system.serviceModel"];
        }

        /// <summary>
        /// Retrieves a WCF binding used by a specific client endpoint
        /// </summary>
        /// <param name="endpoint">The client endpoint</param>
        /// <returns>Correct Binding</returns>
        /// <exception cref="Exception">Thrown if the desired binding didn't exist</exception>
        public Binding GetClientBinding(ChannelEndpointElement endpoint)
        {
            Binding binding = GetBinding(endpoint.Binding);

            if (binding == null)
                throw new Exception(string.Format("Couldn't get the binding with name '{0}' for client endpoint with name '{1}' and contract '{2}'.",
                                                  endpoint.Binding, endpoint.Name, endpoint.Contract));

            if (!string.IsNullOrEmpty(endpoint.BindingConfiguration))
            {
                IBindingConfigurationElement bindingConfiguration =
                    GetBindingConfiguration(endpoint.Binding, endpoint.BindingConfiguration);
                if (bindingConfiguration == null)
                    throw new Exception(
                        string.Format(
                            "Couldn't get the binding configuration with name '{0}' for client endpoint with name '{1}' and contract '{2}'.",
                            endpoint.BindingConfiguration, endpoint.Name, endpoint.Contract));

                bindingConfiguration.ApplyConfiguration(binding);
            }

            return binding;
        }

        /// <summary>
        /// Retrieves a WCF binding used by the system
        /// </summary>
        /// <param name="bindingName">The name of the desired binding</param>
        /// <returns>Correct binding, if it was found. Otherwise null</returns>
        public Binding GetBinding(string bindingName)
        {
            BindingCollectionElement bindingCollectionElement = _serviceModel.Bindings[bindingName];

            if (bindingCollectionElement != null)
            {
                return (Binding) Activator.CreateInstance(bindingCollectionElement.BindingType);
            }

            return null;
        }

        /// <summary>
        /// Retrieves an WCF EndpointAddress from the config
        /// </summary>
        /// <param name="endpoint">Address's client endpoint</param>
        /// <returns>The EndpointAddress who lies behind this endpoint</returns>
        public EndpointAddress GetClientEndpointAddress(ChannelEndpointElement endpoint)
        {
            return new EndpointAddress(endpoint.Address);
        }

        /// <summary>
        /// Retrieves an endpoint from the config
        /// </summary>
        /// <param name="endpointName">Name of the endpoint</param>
        /// <returns>Endpoint, if such exists, otherwise null</returns>
        public ChannelEndpointElement GetClientEndpoint(string endpointName)
        {
            foreach (ChannelEndpointElement endpoint in _serviceModel.Client.Endpoints)
            {
                if (endpoint.Name == endpointName)
                    return endpoint;
            }
            return null;
        }

        /// <summary>
        /// Retrieves a client endpoint with the specified contract from the config.
        /// </summary>
        /// <param name="contract">The contract to find.</param>
        /// <returns>Endpoint, if such exists, otherwise null</returns>
        public ChannelEndpointElement GetClientEndpoint(Type contract)
        {
            foreach (ChannelEndpointElement endpoint in _serviceModel.Client.Endpoints)
            {
                try
                {
                    if (Type.GetType(endpoint.Contract).Equals(contract))
                    {
                        return endpoint;
                    }
                    continue;
                }
                    // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Attempts to find the binding configuration element with the specified configuration name
        /// in the specified binding.
        /// </summary>
        /// <param name="bindingName">The name of the binding.</param>
        /// <param name="configurationName">The name of the configuration.</param>
        /// <returns>
        /// The binding configuration if found; otherwise null.
        /// </returns>
        private IBindingConfigurationElement GetBindingConfiguration(string bindingName, string configurationName)
        {
            var bindingCollectionElement =
                _serviceModel.Bindings[bindingName];
            foreach (IBindingConfigurationElement element in bindingCollectionElement.ConfiguredBindings)
            {
                if (element.Name == configurationName)
                {
                    return element;
                }
            }
            return null;
        }
    }
}
