/*
 * Tracker component that claims devices whose generation starts with "is4" and reports the G6
 * hardware type. Besides hardwareType it provides serviceChannel, which is always true, and
 * isBuiltIn, which is read from the device descriptor.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System.ComponentModel.Composition;
    using Tobii.EyeX.EyeTracking.DevicesCommunication;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    public class GenericG6TrackerStateComponent : GenericTrackerStateComponentBase
    {
        [ImportingConstructor]
        public GenericG6TrackerStateComponent([Import(typeof(IStateComponentManager))] IStateGetter stateGetter) : base(stateGetter)
        {
            // Each added path also needs an action under the same unrooted key, because base
            // GetState looks the action up by the path with its "{param}" root removed.
            _providesForPaths.Add(new PropertyPath("component.tracker.capabilities.serviceChannel"));
            _providesByAction.Add(new PropertyPath("component.tracker.capabilities.serviceChannel"), param => ServiceChannel);
            _providesForPaths.Add(new PropertyPath("component.tracker.physical.isBuiltIn"));
            _providesByAction.Add(new PropertyPath("component.tracker.physical.isBuiltIn"), IsBuiltIn);
        }

        /// <summary>
        /// Constant answer, so every G6 device reports a service channel.
        /// </summary>
        public bool ServiceChannel { get { return true; } }
        public override string HardwareType { get { return Tobii.EyeX.EyeTracking.HardwareType.G6; } }

        /// <summary>
        /// Reads the descriptor another component publishes under "{param}", blocking on the task
        /// until it completes. For param "3" it reads
        /// "{3}.component.tracker.lowlevel.deviceDescriptor".
        /// </summary>
        private bool IsBuiltIn(string param)
        {
            var needPath = new PropertyPath("{" + param + "}.component.tracker.lowlevel.deviceDescriptor");
            DeviceDescriptor descriptor = _stateGetter.GetState(needPath).Result.GetValue<DeviceDescriptor>(needPath);

            return descriptor.IsBuiltInDevice;
        }

        protected override bool HardwareIsProperType(DeviceDescriptor descriptor)
        {
            return descriptor.DeviceInfo.Generation.ToLowerInvariant().StartsWith("is4");
        }
    }
}
