/*
 * Fills the inherited factory map with the core attribute-to-factory pairs during construction, so
 * either Install overload registers all thirteen factories.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class CoreConstraintsFactoriesInstaller : ConstraintsFactoriesInstallerBase
    {
        public CoreConstraintsFactoriesInstaller()
        {
            // The version attribute pairs with WindowsMinVersionConstraintFactory, whose name does
            // not mirror its attribute's name the way the other pairs do.
            AddFactory<WindowsVersionConstraintAttribute, WindowsMinVersionConstraintFactory>();
            AddFactory<WindowsReleaseConstraintAttribute, WindowsReleaseConstraintFactory>();
            AddFactory<PredefinedConstraintAttribute, PredefinedConstraintFactory>();
            AddFactory<DisplayConfigConstraintAttribute, DisplayConfigConstraintFactory>();
            AddFactory<DisplayStatusConstraintAttribute, DisplayStatusConstraintFactory>();
            AddFactory<WindowsHelloConstraintAttribute, WindowsHelloConstraintFactory>();
            // The two keyboard-light attribute types get separate map entries and separate
            // factories, because the map key is the attribute type.
            AddFactory<KeyboardLightEffectConfigConstraintAttribute, KeyboardLightEffectConstraintFactory>();
            AddFactory<KeyboardLightConfigConstraintAttribute, KeyboardLightConstraintFactory>();
            AddFactory<PrecisionTouchpadConstraintAttribute, PrecisionTouchpadConstraintFactory>();
            AddFactory<TrackingDeviceOptionsConstraintAttribute, TrackingDeviceOptionsConstraintFactory>();
            AddFactory<LicenseConstraintAttribute, LicenseConstraintFactory>();
            AddFactory<DisplayRotationConstraintAttribute, DisplayRotationConstraintFactory>();
            AddFactory<TrackedMonitorConstraintAttribute, TrackedMonitorConstraintFactory>();
        }
    }
}
