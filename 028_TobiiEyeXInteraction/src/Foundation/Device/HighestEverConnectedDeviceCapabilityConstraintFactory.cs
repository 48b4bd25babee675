/*
 * Builds a HighestEverConnectedDeviceCapabilityConstraint for each capability constraint
 * attribute, and every one shares the single capability provider given to this factory.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class HighestEverConnectedDeviceCapabilityConstraintFactory : IConstraintFactory<HighestEverConnectedTrackingDeviceCapabilityConstraintAttribute>
    {
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        public HighestEverConnectedDeviceCapabilityConstraintFactory(ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
        {
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
        }

        public IConstraint CreateConstraint(HighestEverConnectedTrackingDeviceCapabilityConstraintAttribute constraintAttribute)
        {
            // Each call returns a new constraint, which subscribes to the provider's
            // HighestEverCapabilityChanged event and computes its level at once.
            return new HighestEverConnectedDeviceCapabilityConstraint(constraintAttribute, _trackingDeviceCapabilityProvider);
        }
    }
}
