/*
 * Turns the monitor count, display duplication, screenpad activity and brightness support into a
 * DisplayConfig flag set. It then maps that set to a constraint level by testing whether it holds
 * every flag the attribute requires. The constructor subscribes to changes from both the display
 * configuration strategy and the screenpad, then evaluates once, so the level is set before any
 * caller reads it. Each re-evaluation rebuilds the list of required flags that are missing and
 * sets the level, which raises ConstraintLevelChanged only on a real change. It then always raises
 * JustificationChanged.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class DisplayConfigConstraint: IJustifyingEnumerableConstraint<DisplayConfig>
    {
        private readonly DisplayConfigConstraintAttribute _constraintAttribute;
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfiguration;
        private readonly IScreenpad _screenpad;
        private ConstraintLevel _constraintLevel;
        /// <summary>
        /// Holds the required flags that were missing at the last evaluation; it is cleared and
        /// refilled in place on every update and exposed directly through Justifications.
        /// </summary>
        private readonly List<DisplayConfig> _justifications = new List<DisplayConfig>();

        public DisplayConfigConstraint(DisplayConfigConstraintAttribute constraintAttribute, IGetDisplayConfigurationStrategy getDisplayConfiguration,IScreenpad screenpad)
        {
            _constraintAttribute = constraintAttribute;
            _getDisplayConfiguration = getDisplayConfiguration;
            _screenpad = screenpad;
            getDisplayConfiguration.DisplayConfigurationChanged += GetDisplayConfigurationOnDisplayConfigurationChanged;
            // Both sources share one handler, so a screenpad change re-runs the whole evaluation,
            // including a fresh monitor count.
            _screenpad.ScreenpadConfigChanged += GetDisplayConfigurationOnDisplayConfigurationChanged;
            UpdateConstraintLevel();
        }

        public event System.EventHandler ConstraintLevelChanged;
        public event System.EventHandler JustificationChanged;
        public IEnumerable<DisplayConfig> Justifications
        {
            get { return _justifications; }
        }

        public ConstraintLevel ConstraintLevel
        {
            get { return _constraintLevel;}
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

        public bool IsPermanent { get; }

        private void GetDisplayConfigurationOnDisplayConfigurationChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            // Flags are OR-ed onto this value in the steps below, so it only gains flags within
            // one evaluation.
            var displayConfigurationConstraint = DisplayConfig.Unknown;
            var numberOfPhysicalMonitors = _getDisplayConfiguration.GetNumberOfPhysicalMonitors();
            this.LogDebug($"Number of physical monitors {numberOfPhysicalMonitors}");
            if (numberOfPhysicalMonitors > 1)
            {
                displayConfigurationConstraint |= DisplayConfig.DualMonitors;
                // With more than one monitor, Supported is added only when the screenpad is active
                // and there are exactly two; three monitors with an active screenpad get
                // DualMonitors alone.
                if(_screenpad.IsActive() && numberOfPhysicalMonitors == 2)
                {
                    displayConfigurationConstraint |= DisplayConfig.Supported;
                }
            }
            else
            {
                // Zero or one physical monitor is treated as a laptop setup and is always marked
                // Supported.
                displayConfigurationConstraint |= DisplayConfig.Laptop;
                displayConfigurationConstraint |= DisplayConfig.Supported;
            }
            // Without duplication both duplication flags are set; with duplication on an active
            // two-monitor screenpad setup only NoDuoScreenDuplication is set; any other
            // duplication sets neither.
            if(!_getDisplayConfiguration.IsDisplayDuplicated())
            {
                this.LogDebug($"No display duplication");
                displayConfigurationConstraint |= DisplayConfig.NoDisplayDuplication;
                displayConfigurationConstraint |= DisplayConfig.NoDuoScreenDuplication;
            }
            else if (_screenpad.IsActive() && numberOfPhysicalMonitors == 2)
            {
                this.LogDebug($"Group screen duplication");
                displayConfigurationConstraint |= DisplayConfig.NoDuoScreenDuplication;
            }
            else
            {
                this.LogDebug($"Screen duplication");
            }
            if (_getDisplayConfiguration.AnyActiveMonitorSupportsWmiBrightness())
            {
                displayConfigurationConstraint |= DisplayConfig.HasWMIBrightnessSupport;
            }
            UpdateJustifications(displayConfigurationConstraint);
            // HasFlag is true only when every bit of the required config is present, so a single
            // missing flag selects FalseValue.
            var constraintLevel = displayConfigurationConstraint.HasFlag(_constraintAttribute.DisplayConfig)
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
            
            if(constraintLevel != ConstraintLevel)
            {
                ConstraintLevel = constraintLevel;
            }

            // Raised after every evaluation, even when the justification list came out the same as
            // before.
            JustificationChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateJustifications(DisplayConfig newConfig)
        {
            _justifications.Clear();
            // XOR marks the bits that differ between requirement and result; masking with the
            // requirement keeps only required bits that are absent. Example: required
            // Supported|NoDisplayDuplication against found DualMonitors|NoDuoScreenDuplication
            // differs in all four bits, and Supported and NoDisplayDuplication remain as
            // justifications.
            var breaches = _constraintAttribute.DisplayConfig ^ newConfig;
            var breakingJustifications = breaches & _constraintAttribute.DisplayConfig;
            // Each defined enum value is added when all of its bits are among the missing required
            // bits.
            foreach (var reason in Enum.GetValues(typeof(DisplayConfig)))
            {
                var reasonIsBreaking = breakingJustifications.HasFlag((DisplayConfig)reason);
                if (reasonIsBreaking)
                {
                    _justifications.Add((DisplayConfig)reason);
                }

            }
        }

    }
}
