/*
 * Creates a TrackingDeviceStatusConstraint per attribute from the two providers injected here.
 * Because the providers are shared, each created constraint adds its own handlers to the same
 * ConnectionStateChanged and EyeTrackingDeviceStatusChanged events, and all of them react to one
 * underlying change.
 */
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceStatusConstraintFactory : IConstraintFactory<TrackingDeviceStatusConstraintAttribute>
    {
        private readonly ITrackingDeviceStatusProvider _trackingDeviceStatusProvider;

        private readonly IConnectionStateProvider _connectionStateProvider;

        public TrackingDeviceStatusConstraintFactory(ITrackingDeviceStatusProvider trackingDeviceStatusProvider,
            IConnectionStateProvider connectionStateProvider)
        {
            _trackingDeviceStatusProvider = trackingDeviceStatusProvider;
            _connectionStateProvider = connectionStateProvider;
        }

        public IConstraint CreateConstraint(TrackingDeviceStatusConstraintAttribute constraintAttribute)
        {
            return new TrackingDeviceStatusConstraint(constraintAttribute, _trackingDeviceStatusProvider,
                _connectionStateProvider);
        }
    }
}
