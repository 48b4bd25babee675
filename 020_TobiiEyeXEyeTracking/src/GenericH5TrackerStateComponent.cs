/*
 * Tracker component that claims devices whose generation starts with "is3" and reports the H5
 * hardware type. It also provides isBuiltIn, taken from the device descriptor that is published
 * for the activated parameter.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System.ComponentModel.Composition;
    using Tobii.EyeX.EyeTracking.DevicesCommunication;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    public class GenericH5TrackerStateComponent : GenericTrackerStateComponentBase
    {
        [ImportingConstructor]
        public GenericH5TrackerStateComponent([Import(typeof(IStateComponentManager))] IStateGetter stateGetter) : base(stateGetter)
        {
            // The path key and its action are registered together, so GetState can resolve the
            // unrooted form to IsBuiltIn.
            _providesForPaths.Add(new PropertyPath("component.tracker.physical.isBuiltIn"));
            _providesByAction.Add(new PropertyPath("component.tracker.physical.isBuiltIn"), IsBuiltIn);
        }

        public override string HardwareType { get { return Tobii.EyeX.EyeTracking.HardwareType.H5; } }

        /// <summary>
        /// Blocks on the state getter to fetch
        /// "{param}.component.tracker.lowlevel.deviceDescriptor" and returns the descriptor's
        /// built-in flag.
        /// </summary>
        private bool IsBuiltIn(string param)
        {
            var needPath = new PropertyPath("{" + param + "}.component.tracker.lowlevel.deviceDescriptor");
            DeviceDescriptor descriptor = _stateGetter.GetState(needPath).Result.GetValue<DeviceDescriptor>(needPath);

            return descriptor.IsBuiltInDevice;
        }

        protected override bool HardwareIsProperType(DeviceDescriptor descriptor)
        {
            return descriptor.DeviceInfo.Generation.ToLowerInvariant().StartsWith("is3");
        }
    }
}
