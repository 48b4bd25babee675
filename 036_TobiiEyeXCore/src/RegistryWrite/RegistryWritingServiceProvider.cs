/*
 * Serves registry write requests from the state manager in the same way the read provider serves
 * reads. It registers itself as an observer on construction. On a change at
 * "signal.registry.write" it takes the first property of the data as the request and passes Hive,
 * View, Key, Field and Value to the injected writer. The response is stamped with the request Id
 * and published to "signal.registry.writeresult". Incomplete requests still produce a failed
 * response on that path.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Core.RegistryWrite
{
    public class RegistryWritingServiceProvider : IStateObserver
    {
        private readonly IStateManager _stateManager;
        private readonly IRegistryWriter _registryWriter;

        public RegistryWritingServiceProvider(IStateManager stateManager, IRegistryWriter registryWriter)
        {
            _stateManager = stateManager;
            _registryWriter = registryWriter;

            // Registration happens in the constructor, so requests can be delivered as soon as the
            // instance exists.
            _stateManager.AddObserver(this);
        }

        public IEnumerable<PropertyPath> ObservesPaths =>
            new List<PropertyPath>
            {
                (PropertyPath)"signal.registry.write"
            };

        public bool IsStore => true;

        public void StateChanged(IStateBag stateBag)
        {
            // Skip if state bag has no node to indicate the state is a folder
            if (stateBag?.RepresentsNode == null)
            {
                return;
            }

            if (stateBag.RepresentsNode.Path == "signal.registry.write")
            {
                // Assumes the first property of the data holds the request as a property bag.
                var valueGroup = (IPropertyBag)stateBag.Data.GetProperties()[0].Value;

                // All six entries must be present before anything is written.
                if (valueGroup.TryGetProperty("Key", out var keyAsIProperty)
                    && valueGroup.TryGetProperty("Value", out var valueAsIProperty)
                    && valueGroup.TryGetProperty("Hive", out var hiveAsIProperty)
                    && valueGroup.TryGetProperty("View", out var viewAsIProperty)
                    && valueGroup.TryGetProperty("Field", out var fieldNameAsIProperty)
                    && valueGroup.TryGetProperty("Id", out var idAsIProperty))
                {
                    var hive = hiveAsIProperty.GetConvertedValue<RegistryHive>();
                    var view = viewAsIProperty.GetConvertedValue<RegistryView>();
                    var key = keyAsIProperty.GetConvertedValue<string>();
                    var field = fieldNameAsIProperty.GetConvertedValue<string>();
                    // The value is converted to a string, so the writer always stores it as text.
                    var value = valueAsIProperty.GetConvertedValue<string>();
                    var id = idAsIProperty.GetConvertedValue<string>();

                    var response = _registryWriter.SetKey(hive, view, key, field, value);
                    response.Id = id;

                    _stateManager.SetStateValueAsync((PropertyPath)"signal.registry.writeresult", response);
                }
                else if(valueGroup.TryGetProperty("Id", out idAsIProperty))
                {
                    // Reached when another entry is missing but an Id is present, so the requester
                    // can still match the failure.
                    var id = idAsIProperty.GetConvertedValue<string>();

                    var response = new RegistryWriteResponse(false , "One or more of provided parameters was incorrect" );
                    response.Id = id;

                    _stateManager.SetStateValueAsync((PropertyPath)"signal.registry.writeresult", response);
                }
                else if(!valueGroup.TryGetProperty("Id", out idAsIProperty))
                {
                    // With no Id available, this failure is published with a null Id.
                    var response = new RegistryWriteResponse(false, "Missing request id");
                    _stateManager.SetStateValueAsync((PropertyPath)"signal.registry.writeresult", response);
                }
            }
        }
    }
}
