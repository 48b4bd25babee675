/*
 * Reflects battery saver mode in an availability constraint. The constructor subscribes to the
 * watcher's enter and exit events and then calls the matching handler itself to apply the current
 * mode. Each handler first checks the attribute's ignore flags. It then picks TrueValue or
 * FalseValue by whether the attribute's BatterySaverStatus is Disabled and sets Justification to
 * the actual mode. Level and justification raise change events only when they differ.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    internal sealed class BatterySaverConstraint : IJustifyingConstraint<BatterySaverStatus>
    {
        private readonly BatterySaverConstraintAttribute _batterySaverConstraintAttribute;

        private ConstraintLevel _constraintLevel;

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;

            set
            {
                if (value == _constraintLevel)
                {
                    return;
                }

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent => false;

        public event EventHandler ConstraintLevelChanged;


        public event EventHandler JustificationChanged;

        private BatterySaverStatus _justification;
        public BatterySaverStatus Justification
        {
            get => _justification;

            set
            {
                if (value == _justification)
                {
                    return;
                }

                _justification = value;
                JustificationChanged?.Invoke(this, EventArgs.Empty);
            }
        }



        public BatterySaverConstraint(IBatterySaverModeWatcher batterySaverModeWatcher,
            BatterySaverConstraintAttribute batterySaverConstraintAttribute)
        {
            _batterySaverConstraintAttribute = batterySaverConstraintAttribute;

            batterySaverModeWatcher.EnterBatterySaverMode += BatterySaverModeWatcherOnEnterBatterySaverMode;
            batterySaverModeWatcher.ExitBatterySaverMode += BatterySaverModeWatcherOnExitBatterySaverMode;

            // Any value other than true takes the exit path, so the initial level always comes
            // from one of the two handlers. The exception is when the ignore check skips it, and
            // then the level stays at its default.
            if (batterySaverModeWatcher.BatterySaverMode == true)
            {
                BatterySaverModeWatcherOnEnterBatterySaverMode(this, batterySaverModeWatcher.BatterySaverIgnore);
            }
            else
            {
                BatterySaverModeWatcherOnExitBatterySaverMode(this, batterySaverModeWatcher.BatterySaverIgnore);
            }
        }

        private void BatterySaverModeWatcherOnEnterBatterySaverMode(object sender, BatterySaverIgnore ignoreFlag)
        {
            if (ShouldIgnoreBatterySaver(ignoreFlag))
            {
                return;
            }

            // When the attribute requires Disabled, entering saver mode fails the constraint
            // (FalseValue); for any other required status it satisfies it (TrueValue).
            ConstraintLevel = _batterySaverConstraintAttribute.BatterySaverStatus == BatterySaverStatus.Disabled ? _batterySaverConstraintAttribute.FalseValue : _batterySaverConstraintAttribute.TrueValue;
            Justification = BatterySaverStatus.Enabled;

        }

        private void BatterySaverModeWatcherOnExitBatterySaverMode(object sender, BatterySaverIgnore ignoreFlag)
        {
            if (ShouldIgnoreBatterySaver(ignoreFlag))
            {
                return;
            }

            // Mirror of the enter case: a Disabled requirement is met on exit (TrueValue), any
            // other gives FalseValue.
            ConstraintLevel = _batterySaverConstraintAttribute.BatterySaverStatus == BatterySaverStatus.Disabled ? _batterySaverConstraintAttribute.TrueValue : _batterySaverConstraintAttribute.FalseValue;
            Justification = BatterySaverStatus.Disabled;
        }

        /// <summary>
        /// Returns true only when the attribute names ignore flags other than None and the incoming
        /// flags contain all of them, because HasFlag demands every bit. For example, an attribute
        /// flag A against incoming A|B ignores the event, while against B alone it does not.
        /// Ignored events leave level and justification unchanged.
        /// </summary>
        private bool ShouldIgnoreBatterySaver(BatterySaverIgnore ignoreFlag)
        {
            return _batterySaverConstraintAttribute.BatterySaverIgnore != BatterySaverIgnore.None &&
                ignoreFlag.HasFlag(_batterySaverConstraintAttribute.BatterySaverIgnore);
        }
    }
}
