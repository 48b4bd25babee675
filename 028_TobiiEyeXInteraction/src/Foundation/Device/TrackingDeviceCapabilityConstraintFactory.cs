/*
 * Builds availability constraints for members marked with the tracking device capability
 * attribute, pairing each attribute with the capability provider given at construction; the
 * constraint itself does the checking.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class
        TrackingDeviceCapabilityConstraintFactory :
            IConstraintFactory<TrackingDeviceCapabilityConstraintAttribute>
    {
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        public TrackingDeviceCapabilityConstraintFactory(
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
        {
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
        }

        /// <summary>
        /// Each call creates a new constraint, but all of them are given the same provider
        /// instance.
        /// </summary>
        public IConstraint CreateConstraint(TrackingDeviceCapabilityConstraintAttribute constraintAttribute)
        {
            return new TrackingDeviceCapabilityConstraint(constraintAttribute,
                _trackingDeviceCapabilityProvider);
        }
    }
}
