using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Helper for getting service model configuration i.e. get bindings and address from endpoint configuration.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1724")]
    public class ServiceModelConfigHelper
    {
        /// <summary>
        /// Stays null when the configuration has no system.serviceModel group; every lookup below
        /// then throws a NullReferenceException.
        /// </summary>
        private readonly ServiceModelSectionGroup _serviceModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configuration">Configuration containing service model configuration.</param>
        public ServiceModelConfigHelper(Configuration configuration)
        {
            // The cast assumes the group is registered as a ServiceModelSectionGroup, which is the
            // standard registration for this section.
            _serviceModel = (ServiceModelSectionGroup) configuration.SectionGroups["system.serviceModel"];
        }

        /// <summary>
        /// Gets configured binding for an endpoint.
        /// </summary>
        /// <param name="endpoint">Service endpoint.</param>
        /// <returns>A suitable binding.</returns>
        public Binding GetClientBinding(ChannelEndpointElement endpoint)
        {
            // Get binding
            Binding binding = GetBinding(endpoint.Binding);
            // A binding name that is not configured gives null, which is turned into an exception
            // that names the endpoint and contract.
            if (binding == null)
            {
                // No suitable binding found, throw
                throw new InvalidChannelBindingException(string.Format("Couldn't get the binding with name '{0}' for client endpoint with name '{1}' and contract '{2}'.", endpoint.Binding, endpoint.Name, endpoint.Contract));
            }
            // Get binding configuration, if any
            if (!string.IsNullOrEmpty(endpoint.BindingConfiguration))
            {
                // The configuration is looked up under the endpoint's binding name, so a
                // configuration declared under another binding type is not found.
                IBindingConfigurationElement bindingConfiguration = GetBindingConfiguration(endpoint.Binding, endpoint.BindingConfiguration);
                // A configuration name that is given but not found is an error; an empty name
                // leaves the binding at its defaults.
                if (bindingConfiguration == null)
                {
                    // No suitable binding found, throw
                    throw new InvalidChannelBindingException(string.Format("Couldn't get the binding configuration with name '{0}' for client endpoint with name '{1}' and contract '{2}'.", endpoint.BindingConfiguration, endpoint.Name, endpoint.Contract));
                }

                // Apply the configuration to the configured binding
                bindingConfiguration.ApplyConfiguration(binding);
            }

            // Return configured binding
            return binding;
        }

        /// <summary>
        /// Gets a Binding from name.
        /// </summary>
        /// <param name="bindingName">The name of the binding.</param>
        /// <returns>The Binding.</returns>
        public Binding GetBinding(String bindingName)
        {
            // Get binding
            BindingCollectionElement bindingElement = _serviceModel.Bindings[bindingName];
            if (bindingElement != null)
            {
                // Creates a default instance of the configured binding type; its settings come
                // only from ApplyConfiguration above.
                return (Binding)Activator.CreateInstance(bindingElement.BindingType);
            }

            // Couldn't find a binding
            return null;
        }

        /// <summary>
        /// Gets a configured channel endpoint address.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>The endpoint address.</returns>
        public EndpointAddress GetClientEndpointAddress(ChannelEndpointElement endpoint)
        {
            // The configured address is used as it is, with no identity or headers added.
            return new EndpointAddress(endpoint.Address);
        }

        /// <summary>
        /// Get a channel endpoint config element.
        /// </summary>
        /// <param name="endpointName">The endpoint name.</param>
        /// <returns>The endpoint element.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public ChannelEndpointElement GetClientEndpoint(string endpointName)
        {
            // Loop through available endpoints
            foreach (ChannelEndpointElement channelEndpoint in _serviceModel.Client.Endpoints)
            {
                // Check if the name is matching
                if (channelEndpoint.Name == endpointName)
                {
                    // The first endpoint with that name wins, and an unmatched name gives null
                    // rather than an exception.
                    return channelEndpoint;
                }
            }

            // No matching endpoint found, return null.
            return null;
        }

        /// <summary>
        /// Get a channel endpoint config element from contract.
        /// </summary>
        /// <param name="contract">The type of the interface defining the contract.</param>
        /// <returns>The endpoint element.</returns>
        public ChannelEndpointElement GetClientEndpoint(Type contract)
        {
            // Loop through available endpoints
            foreach (ChannelEndpointElement channelEndpoint in _serviceModel.Client.Endpoints)
            {
                // Check if the contract is matching
                try
                {
                    // Type.GetType resolves only types that the current assembly or mscorlib can
                    // reach without an assembly-qualified name; otherwise it returns null and the
                    // catch below skips that endpoint.
                    if (Type.GetType(channelEndpoint.Contract).Equals(contract))
                    {
                        // The first endpoint whose contract resolves to the requested type is
                        // returned.
                        return channelEndpoint;
                    }
                }
                catch
                {
                    // Ignore any errors resolving the type
                }
            }

            // No matching endpoint found, return null.
            return null;
        }

        /// <summary>
        /// Only called after GetBinding has found the binding name, so the Bindings lookup here is
        /// not null.
        /// </summary>
        private IBindingConfigurationElement GetBindingConfiguration(String bindingName, String configurationName)
        {
            // Find a binding of correct type w/ correct configuration
            foreach (IBindingConfigurationElement configuredBinding in _serviceModel.Bindings[bindingName].ConfiguredBindings)
            {
                // Names are compared exactly, including case.
                if (configuredBinding.Name == configurationName)
                {
                    return configuredBinding;
                }
            }

            // No suitable binding configuration found
            return null;
        }
    }
}
