/*
 * Creates one TrackingDeviceCapabilityConstraint per enablability attribute and hands each the
 * same injected capability and connection-state providers.
 */
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceCapabilityEnablabilityConstraintFactory : IConstraintFactory<TrackingDeviceCapabilityEnablabilityConstraintAttribute>
    {
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly IConnectionStateProvider _connectionStateProvider;

        public TrackingDeviceCapabilityEnablabilityConstraintFactory(ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider, IConnectionStateProvider connectionStateProvider)
        {
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _connectionStateProvider = connectionStateProvider;
        }

        /// <summary>
        /// Each call builds a new constraint that subscribes to both providers and evaluates its
        /// level in its constructor. The providers are shared, so many constraints created here
        /// listen to the same events at once, each judging them by its own attribute.
        /// </summary>
        public IConstraint CreateConstraint(TrackingDeviceCapabilityEnablabilityConstraintAttribute constraintAttribute)
        {
            return new TrackingDeviceCapabilityConstraint(constraintAttribute,
                _trackingDeviceCapabilityProvider, _connectionStateProvider);
        }
    }
}
