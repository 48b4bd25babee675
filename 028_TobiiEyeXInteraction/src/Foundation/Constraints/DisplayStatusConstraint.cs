/*
 * Ties a constraint level to the monitor power state reported by a power settings watcher. The
 * constructor subscribes to MonitorDisplayStateChanged and evaluates once. Each later event
 * re-reads the watcher's current MonitorDisplayState instead of using the value passed with the
 * event. The state is reduced to a DisplayStatus and compared with the attribute's DisplayStatus
 * to choose TrueValue or FalseValue. ConstraintLevelChanged fires only when the chosen level
 * differs from the stored one.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Windows;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class DisplayStatusConstraint : IConstraint
    {
        private readonly DisplayStatusConstraintAttribute _constraintAttribute;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private ConstraintLevel _constraintLevel;

        public DisplayStatusConstraint(DisplayStatusConstraintAttribute constraintAttribute,
            IPowerSettingsWatcher powerSettingsWatcher)
        {
            _constraintAttribute = constraintAttribute;
            _powerSettingsWatcher = powerSettingsWatcher;
            _powerSettingsWatcher.MonitorDisplayStateChanged += PowerSettingsWatcherOnMonitorDisplayStateChanged;
            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel
        {
            get { return _constraintLevel; }
            private set
            {
                if (_constraintLevel == value)
                {
                    return;
                }

                _constraintLevel = value;

                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent { get; } = false;

        /// <summary>
        /// The event argument is ignored; UpdateConstraintLevel reads the watcher's property
        /// instead.
        /// </summary>
        private void PowerSettingsWatcherOnMonitorDisplayStateChanged(MonitorDisplayState monitordisplaystate)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            DisplayStatus displayStatus = (DisplayStatus) 0;
            switch (_powerSettingsWatcher.MonitorDisplayState)
            {
                case MonitorDisplayState.On:
                    displayStatus = DisplayStatus.DisplayOn;
                    break;
                case MonitorDisplayState.Off:
                    displayStatus = DisplayStatus.DisplayOff;
                    break;
                // Dimmed counts as off, so an attribute asking for DisplayOff matches both Off and
                // Dimmed.
                case MonitorDisplayState.Dimmed:
                    displayStatus = DisplayStatus.DisplayOff;
                    break;
                default:
                    // Any other state throws; if this happens in the constructor, the constraint
                    // is not created.
                    throw new ArgumentOutOfRangeException();
            }

            this.LogDebug($"Update display status constraint: new status {displayStatus}, monitorDisplayState {_powerSettingsWatcher.MonitorDisplayState}");

            // Uses exact equality. For example, an attribute asking for DisplayOn with a dimmed
            // monitor gives FalseValue.
            ConstraintLevel = displayStatus == _constraintAttribute.DisplayStatus
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
        }
    }
}
