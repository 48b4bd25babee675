/*
 * Builds a display status constraint for each DisplayStatusConstraintAttribute it is given. Every
 * constraint receives the power settings watcher passed to this factory, so all of them observe
 * the same source.
 */
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class DisplayStatusConstraintFactory : IConstraintFactory<DisplayStatusConstraintAttribute>
    {
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;

        public DisplayStatusConstraintFactory(IPowerSettingsWatcher powerSettingsWatcher)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
        }

        /// <summary>
        /// A new constraint is built on every call; nothing is cached.
        /// </summary>
        public IConstraint CreateConstraint(DisplayStatusConstraintAttribute constraintAttribute)
        {
            return new DisplayStatusConstraint(constraintAttribute, _powerSettingsWatcher);
        }
    }
}
