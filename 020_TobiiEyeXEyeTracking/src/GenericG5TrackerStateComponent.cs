/*
 * Tracker component that claims devices whose generation string starts with "is2", compared
 * without regard to case, and reports the G5 hardware type. All other behaviour comes from the
 * base class.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.ComponentModel.Composition;
    using Tobii.EyeX.EyeTracking.DevicesCommunication;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    public class GenericG5TrackerStateComponent : GenericTrackerStateComponentBase
    {
        [ImportingConstructor]
        public GenericG5TrackerStateComponent([Import(typeof(IStateComponentManager))] IStateGetter stateGetter) : base(stateGetter)
        {
        }

        public override string HardwareType { get { return Tobii.EyeX.EyeTracking.HardwareType.G5; } }

        protected override bool HardwareIsProperType(DeviceDescriptor descriptor)
        {
            // Generation is lowercased, so "IS2..." and "is2..." both pass.
            return descriptor.DeviceInfo.Generation.ToLowerInvariant().StartsWith("is2");
        }
    }
}
