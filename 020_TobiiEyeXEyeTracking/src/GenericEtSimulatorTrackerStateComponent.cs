/*
 * Tracker component that claims devices whose model name contains "etsimulator", compared without
 * regard to case, and reports the simulator hardware type. It keeps the base class's shared
 * provider behaviour.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Tobii.EyeX.EyeTracking.DevicesCommunication;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    public class GenericEtSimulatorTrackerStateComponent : GenericTrackerStateComponentBase
    {
        /// <summary>
        /// The state getter is imported as the component manager and is later used by the base
        /// class to read device descriptors.
        /// </summary>
        [ImportingConstructor]
        public GenericEtSimulatorTrackerStateComponent([Import(typeof(IStateComponentManager))] IStateGetter stateGetter) : base(stateGetter)
        {
        }
        public override string HardwareType { get { return Tobii.EyeX.EyeTracking.HardwareType.Simulator; } }

        protected override bool HardwareIsProperType(DeviceDescriptor descriptor)
        {
            // The model is lowercased first, so "ETSimulator" and "etsimulator" both match.
            return descriptor.DeviceInfo.Model.ToLowerInvariant().Contains("etsimulator");
        }
    }
}
