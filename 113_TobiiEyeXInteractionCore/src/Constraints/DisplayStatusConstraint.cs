/*
 * Keeps a constraint level that follows whether the monitor is on or off, as reported by a
 * power-settings watcher. The constructor subscribes to the watcher's display-state event and
 * computes an initial level. Each later event recomputes that level, and the ConstraintLevel
 * setter raises ConstraintLevelChanged only when the value actually changes.
 */
using System;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class DisplayStatusConstraint : IConstraint
    {
        private readonly DisplayStatusConstraintAttribute _constraintAttribute;

        private readonly IPowerSettingsWatcher _powerSettingsWatcher;

        private ConstraintLevel _constraintLevel;

        public DisplayStatusConstraint(DisplayStatusConstraintAttribute constraintAttribute, IPowerSettingsWatcher powerSettingsWatcher)
        {
            _constraintAttribute = constraintAttribute;

            _powerSettingsWatcher = powerSettingsWatcher;
            _powerSettingsWatcher.MonitorDisplayStateChanged += PowerSettingsWatcherOnMonitorDisplayStateChanged;

            // Runs after subscribing, so the level reflects the current state from the start.
            // ConstraintLevelChanged has no subscribers yet, so this first assignment goes
            // unobserved.
            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            private set
            {
                // Suppresses duplicate notifications. For example, On followed by Dimmed maps to
                // the same level twice, and the second update raises nothing.
                if (_constraintLevel == value) { return; }
                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Never assigned, so it reads false.
        /// </summary>
        public bool IsPermanent { get; }

        private void PowerSettingsWatcherOnMonitorDisplayStateChanged(MonitorDisplayState monitordisplaystate)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            var currentStatus = DisplayStatus.Unknown;
            switch (_powerSettingsWatcher.MonitorDisplayState)
            {
                case MonitorDisplayState.Off:
                    currentStatus = DisplayStatus.Off;
                    break;
                case MonitorDisplayState.On:
                    currentStatus = DisplayStatus.On;
                    break;
                // Dimmed counts as On, so a dimmed screen satisfies an attribute that asks for
                // DisplayStatus.On.
                case MonitorDisplayState.Dimmed:
                    currentStatus = DisplayStatus.On;
                    break;
                default:
                    // An unmapped watcher state throws here; during construction this prevents the
                    // constraint from being created.
                    throw new ArgumentOutOfRangeException();
            }

            this.LogDebug($"Update display status constraint: new status {currentStatus}, monitorDisplayState {_powerSettingsWatcher.MonitorDisplayState}");
            // A match with the attribute's wanted status yields TrueValue, otherwise FalseValue.
            // Unknown never reaches this comparison, because every case above either assigns a
            // status or throws.
            ConstraintLevel = currentStatus == _constraintAttribute.DisplayStatus
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
        }
    }
}
