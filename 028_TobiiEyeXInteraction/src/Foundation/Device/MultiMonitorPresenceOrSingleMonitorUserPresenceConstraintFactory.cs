/*
 * Factory for MultiMonitorPresenceOrSingleMonitorUserPresenceConstraint. It keeps the capability
 * provider, the engine connection state provider and the display configuration strategy it
 * receives once. It passes all three, together with each attribute, to a new constraint.
 */
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintFactory : IConstraintFactory<MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintAttribute>
    {
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly IConnectionStateProvider _connectionStateProvider;
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfiguration;

        public MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintFactory(
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
            IConnectionStateProvider connectionStateProvider,
            IGetDisplayConfigurationStrategy getDisplayConfiguration)
        {
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _connectionStateProvider = connectionStateProvider;
            _getDisplayConfiguration = getDisplayConfiguration;
        }

        public IConstraint CreateConstraint(MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintAttribute constraintAttribute)
        {
            // Nothing is cached: each attribute gets its own constraint instance, while the three
            // dependencies are the same shared objects for all of them.
            return new MultiMonitorPresenceOrSingleMonitorUserPresenceConstraint(constraintAttribute, _trackingDeviceCapabilityProvider, _connectionStateProvider, _getDisplayConfiguration);
        }
    }
}
