/*
 * Lists the core attribute-to-factory pairs. The base installer's Install methods later register
 * each pair with Windsor or a Caliburn.Micro SimpleContainer, where
 * ContainerConstraintFactoryManager resolves them by attribute type.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    /// <summary>
    /// Registration of core constraints factories
    /// </summary>
    public class CoreConstraintsFactoriesInstaller : ConstraintsFactoriesInstallerBase
    {
        /// <summary>
        /// Each AddFactory call keys Factories by IConstraintFactory&lt;attribute&gt;, so the pairs
        /// have to be added here in the constructor, before Install enumerates them. A second pair
        /// for the same attribute type would overwrite the first rather than throw, since the
        /// dictionary indexer is used.
        /// </summary>
        public CoreConstraintsFactoriesInstaller()
        {
            AddFactory<WindowsVersionConstraintAttribute, WindowsMinVersionConstraintFactory>();
            AddFactory<WindowsReleaseConstraintAttribute, WindowsReleaseConstraintFactory>();
            AddFactory<PredefinedConstraintAttribute, PredefinedConstraintFactory>();
            AddFactory<DisplayConfigConstraintAttribute, DisplayConfigConstraintFactory>();
            AddFactory<DisplayStatusConstraintAttribute, DisplayStatusConstraintFactory>();
            AddFactory<WindowsHelloConstraintAttribute, WindowsHelloConstraintFactory>();
            AddFactory<KeyboardLightEffectConfigConstraintAttribute, KeyboardLightEffectConstraintFactory>();
            AddFactory<KeyboardLightConfigConstraintAttribute, KeyboardLightConstraintFactory>();
            AddFactory<LicenseConstraintAttribute, LicenseConstraintFactory>();
            AddFactory<DisplayRotationConstraintAttribute, DisplayRotationConstraintFactory>();
            AddFactory<TrackedMonitorConstraintAttribute, TrackedMonitorConstraintFactory>();
            AddFactory<BatterySaverConstraintAttribute, BatterySaverConstraintFactory>();
            AddFactory<AvatarFeatureEnabledConstraintAttribute, AvatarFeatureEnabledConstraintFactory>();
        }
    }
}
