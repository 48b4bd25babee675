/*
 * Creates a DisplayStatusConstraint per attribute, all sharing the watcher given to the factory.
 * Each constraint subscribes to the watcher's MonitorDisplayStateChanged in its own constructor.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Streaming.Domain.Windows;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class DisplayStatusConstraintFactory : IConstraintFactory<DisplayStatusConstraintAttribute>
    {
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;

        public DisplayStatusConstraintFactory(IPowerSettingsWatcher powerSettingsWatcher)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
        }

        public IConstraint CreateConstraint(DisplayStatusConstraintAttribute constraintAttribute)
        {
            // Each call returns a new instance; nothing is cached or reused.
            return new DisplayStatusConstraint(constraintAttribute, _powerSettingsWatcher);
        }

    }
}
