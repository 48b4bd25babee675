/*
 * Serves registry read requests that arrive through the state manager. The constructor registers
 * the instance as an observer. When state at "signal.registry.read" changes, the first property of
 * the data is taken as the request group, and its Key, Hive, View and Field go to the injected
 * reader. The response is stamped with the request Id and published to
 * "signal.registry.readresult". Requests with missing parameters still get a failed response on
 * that same result path.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Core.RegistryRead
{
    public class RegistryReadingServiceProvider : IStateObserver
    {
        private readonly IStateManager _stateManager;
        private readonly IRegistryReader _registryReader;

        public RegistryReadingServiceProvider(IStateManager stateManager, IRegistryReader registryReader)
        {
            _stateManager = stateManager;
            _registryReader = registryReader;

            _stateManager.AddObserver(this);
        }

        public IEnumerable<PropertyPath> ObservesPaths =>
            new List<PropertyPath>
            {
                (PropertyPath)"signal.registry.read"
            };

        public bool IsStore => true;

        public void StateChanged(IStateBag stateBag)
        {
            // Skip if state bag has no node to indicate the state is a folder
            if (stateBag?.RepresentsNode == null)
            {
                return;
            }

            if (stateBag.RepresentsNode.Path == "signal.registry.read")
            {
                // Assumes the data's first property holds the request as a property bag.
                var valueGroup = (IPropertyBag)stateBag.Data.GetProperties()[0].Value;

                if (valueGroup.TryGetProperty("Key", out var keyAsIProperty)
                    && valueGroup.TryGetProperty("Hive", out var hiveAsIProperty)
                    && valueGroup.TryGetProperty("View", out var viewAsIProperty)
                    && valueGroup.TryGetProperty("Field", out var fieldNameAsIProperty)
                    && valueGroup.TryGetProperty("Id", out var idAsIProperty))
                {
                    // Hive and View are converted to the Microsoft.Win32 RegistryHive and
                    // RegistryView enums that the reader takes.
                    var hive = hiveAsIProperty.GetConvertedValue<RegistryHive>();
                    var view = viewAsIProperty.GetConvertedValue<RegistryView>();
                    var key = keyAsIProperty.GetConvertedValue<string>();
                    var field = fieldNameAsIProperty.GetConvertedValue<string>();
                    var id = idAsIProperty.GetConvertedValue<string>();

                    var response = _registryReader.GetKey(hive, view, key, field);
                    
                    // Every result goes to the same path, so the Id is what lets a requester match
                    // this result to its request.
                    response.Id = id;

                    _stateManager.SetStateValueAsync((PropertyPath)"signal.registry.readresult", response);
                }
                else if (valueGroup.TryGetProperty("Id", out idAsIProperty))
                {
                    // Reached when Key, Hive, View or Field is missing but an Id exists, so the
                    // failure can still be matched to its request.
                    var id = idAsIProperty.GetConvertedValue<string>();

                    var response = new RegistryReadResponse(false , string.Empty,  "One or more of provided parameters was incorrect");
                    response.Id = id;

                    _stateManager.SetStateValueAsync((PropertyPath)"signal.registry.readresult", response);
                }
                else if (!valueGroup.TryGetProperty("Id", out idAsIProperty))
                {
                    // With no Id available, this failure is published with a null Id.
                    var response = new RegistryReadResponse(false, string.Empty, "Missing request id");
                    
                    _stateManager.SetStateValueAsync((PropertyPath)"signal.registry.readresult", response);
                }
            }
        }
    }
}
