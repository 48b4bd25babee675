/*
 * Turns the current display setup into a set of DisplayConfig flags and maps it to one of the
 * attribute's two constraint levels. The constructor subscribes to the configuration strategy and
 * computes the level at once, and each later DisplayConfigurationChanged reruns the same
 * UpdateConstraintLevel. Each run rebuilds the flag set from scratch and refills the justification
 * list with the required flags that are missing. It then updates the level, which raises
 * ConstraintLevelChanged only when the value differs, and raises JustificationChanged every time.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class DisplayConfigConstraint : IJustifyingEnumerableConstraint<DisplayConfig>
    {
        private readonly DisplayConfigConstraintAttribute _constraintAttribute;
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfiguration;
        private ConstraintLevel _constraintLevel;
        /// <summary>
        /// Cleared and refilled on each update; Justifications returns this same list object, so a
        /// caller that keeps the enumerable sees its later contents.
        /// </summary>
        private readonly List<DisplayConfig> _justifications = new List<DisplayConfig>();

        public DisplayConfigConstraint(DisplayConfigConstraintAttribute constraintAttribute, IGetDisplayConfigurationStrategy getDisplayConfiguration)
        {
            _constraintAttribute = constraintAttribute;
            _getDisplayConfiguration = getDisplayConfiguration;
            getDisplayConfiguration.DisplayConfigurationChanged += GetDisplayConfigurationOnDisplayConfigurationChanged;
            UpdateConstraintLevel();
        }

        public IEnumerable<DisplayConfig> Justifications => _justifications;
        public event EventHandler ConstraintLevelChanged;
        public event EventHandler JustificationChanged;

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

        private void GetDisplayConfigurationOnDisplayConfigurationChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            // Starts with no flags and each check below adds to it, so nothing carries over from
            // the previous run.
            DisplayConfig actualConfig = (DisplayConfig) 0;
            int numberOfPhysicalMonitors = _getDisplayConfiguration.GetNumberOfPhysicalMonitors();
            this.LogDebug($"Number of physical monitors {numberOfPhysicalMonitors}");
            // Zero monitors and one monitor both count as single. For example, one non-duplicated
            // monitor without WMI brightness gives SingleMonitor | SingleMonitorSpotlights |
            // NoDisplayDuplication | NoDisplayDuplicationSpotlights.
            if (numberOfPhysicalMonitors > 1)
            {
                actualConfig |= DisplayConfig.MultipleMonitors;
            }
            else
            {
                actualConfig |= DisplayConfig.SingleMonitor;
                actualConfig |= DisplayConfig.SingleMonitorSpotlights;
            }

            if (!_getDisplayConfiguration.IsDisplayDuplicated())
            {
                this.LogDebug("No display duplication");
                actualConfig |= DisplayConfig.NoDisplayDuplication;
                actualConfig |= DisplayConfig.NoDisplayDuplicationSpotlights;
            }
            else
            {
                this.LogDebug("Screen duplication");
            }

            if (_getDisplayConfiguration.AnyActiveMonitorSupportsWmiBrightness())
            {
                actualConfig |= DisplayConfig.AnyMonitorSupportsWmiBrightness;
            }

            // Justifications are rebuilt before the level is set, so handlers of
            // ConstraintLevelChanged already see the list for the new configuration.
            UpdateJustifications(actualConfig);
            // HasFlag is true only when every required bit is present in the actual set; a
            // required value of zero always matches and gives TrueValue.
            ConstraintLevel constraintLevel =
                actualConfig.HasFlag(_constraintAttribute.DisplayConfig)
                    ? _constraintAttribute.TrueValue
                    : _constraintAttribute.FalseValue;

            if (constraintLevel != ConstraintLevel)
            {
                ConstraintLevel = constraintLevel;
            }

            // Raised on every update, even when the list content is the same as before.
            JustificationChanged?.Invoke(this, EventArgs.Empty);
        }


        private void UpdateJustifications(DisplayConfig newConfig)
        {
            _justifications.Clear();
            // (required XOR actual) AND required keeps the required bits that are absent from the
            // actual set. For example, requiring MultipleMonitors | NoDisplayDuplication with one
            // non-duplicated monitor leaves only MultipleMonitors.
            var justifications =
                (_constraintAttribute.DisplayConfig ^ newConfig) & _constraintAttribute.DisplayConfig;

            // Each named enum value whose bits all lie in the missing set is added, so a composite
            // member made only of missing bits would appear as well.
            foreach (DisplayConfig flag in Enum.GetValues(typeof(DisplayConfig)))
            {
                if (justifications.HasFlag(flag))
                {
                    _justifications.Add(flag);
                }
            }
        }
    }

}
