/*
 * Pairs each foundation constraint attribute type with the factory type that builds its
 * constraint, calling AddFactory once per pair when the installer is constructed.
 */
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Foundation.Device;

using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    public class FoundationConstraintsFactoriesInstaller : ConstraintsFactoriesInstallerBase
    {
        /// <summary>
        /// Five pairs are added here, so a new constraint attribute from this layer gets no factory
        /// from this installer until it has its own AddFactory line.
        /// </summary>
        public FoundationConstraintsFactoriesInstaller()
        {
            AddFactory<TrackingDeviceCapabilityAvailabilityConstraintAttribute, TrackingDeviceCapabilityAvailabilityConstraintFactory>();
            AddFactory<TrackingDeviceCapabilityEnablabilityConstraintAttribute, TrackingDeviceCapabilityEnablabilityConstraintFactory>();
            AddFactory<HighestEverConnectedTrackingDeviceCapabilityConstraintAttribute, HighestEverConnectedDeviceCapabilityConstraintFactory>();
            AddFactory<TrackingDeviceStatusConstraintAttribute, TrackingDeviceStatusConstraintFactory>();
            AddFactory<MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintAttribute, MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintFactory>();
        }
    }
}
