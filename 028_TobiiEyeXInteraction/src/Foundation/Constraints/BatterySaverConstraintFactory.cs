/*
 * Builds a BatterySaverConstraint for each attribute and passes the single watcher injected here,
 * so all those constraints subscribe to and read the same watcher's mode and ignore flags.
 */
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    internal sealed class BatterySaverConstraintFactory : IConstraintFactory<BatterySaverConstraintAttribute>
    {
        private readonly IBatterySaverModeWatcher _powerSaveModeWatcher;

        public BatterySaverConstraintFactory(IBatterySaverModeWatcher powerSaveModeWatcher)
        {
            _powerSaveModeWatcher = powerSaveModeWatcher;
        }

        public IConstraint CreateConstraint(BatterySaverConstraintAttribute constraintAttribute)
        {
            return new BatterySaverConstraint(_powerSaveModeWatcher, constraintAttribute);
        }
    }
}
