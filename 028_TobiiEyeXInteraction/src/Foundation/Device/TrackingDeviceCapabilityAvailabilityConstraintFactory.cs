/*
 * Creates one TrackingDeviceCapabilityAvailabilityConstraint per attribute and hands each the same
 * injected capability provider.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceCapabilityAvailabilityConstraintFactory : IConstraintFactory<TrackingDeviceCapabilityAvailabilityConstraintAttribute>
    {
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        public TrackingDeviceCapabilityAvailabilityConstraintFactory(ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
        {
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
        }

        /// <summary>
        /// Each call returns a new instance that subscribes to the provider and computes its level
        /// in its constructor, so it is live as soon as it is returned.
        /// </summary>
        public IConstraint CreateConstraint(TrackingDeviceCapabilityAvailabilityConstraintAttribute constraintAttribute)
        {
            return new TrackingDeviceCapabilityAvailabilityConstraint(constraintAttribute,
                _trackingDeviceCapabilityProvider);
        }
    }
}
