/*
 * Computes an availability level from the engine connection, the enabled device capabilities and
 * the physical monitor count, and records a reason when several monitors make the level false. The
 * constructor subscribes to change events from the three providers and then evaluates once. Every
 * event reruns the same evaluation, which reads current values from the providers rather than
 * event data. Results reach listeners through ConstraintLevelChanged, which is raised only when
 * the level actually changes, and through JustificationChanged together with Justifications.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class MultiMonitorPresenceOrSingleMonitorUserPresenceConstraint : IJustifyingEnumerableConstraint<DisplayConfig>
    {
        /// <summary>
        /// Supplies the TrueValue and FalseValue levels that this constraint switches between.
        /// </summary>
        private readonly MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintAttribute _constraintAttribute;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly IConnectionStateProvider _connectionStateProvider;
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfiguration;
        private ConstraintLevel _constraintLevel;
        /// <summary>
        /// Holds the reasons for the current false level and is rebuilt on every evaluation.
        /// Justifications returns this same list, so readers see later updates.
        /// </summary>
        private readonly List<DisplayConfig> _justifications = new List<DisplayConfig>();

        public MultiMonitorPresenceOrSingleMonitorUserPresenceConstraint(
            MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintAttribute constraintAttribute,
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
            IConnectionStateProvider connectionStateProvider,
            IGetDisplayConfigurationStrategy getDisplayConfiguration)
        {
            _constraintAttribute = constraintAttribute;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _connectionStateProvider = connectionStateProvider;
            _getDisplayConfiguration = getDisplayConfiguration;

            getDisplayConfiguration.DisplayConfigurationChanged += GetDisplayConfigurationOnDisplayConfigurationChanged;
            _connectionStateProvider.ConnectionStateChanged += ConnectionStateProviderOnConnectionStateChanged;
            _trackingDeviceCapabilityProvider.EnabledCapabilityChanged += CurrentCapabilityProviderOnCurrentCapabilityChanged;

            // Without this call the level would stay at its default until the first provider
            // event.
            UpdateConstraintLevel();
        }

        public bool IsPermanent => false;

        public event EventHandler ConstraintLevelChanged;
        public event EventHandler JustificationChanged;

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            set
            {
                // An equal value returns early, so a reevaluation that reaches the same result
                // raises no event.
                if (value == _constraintLevel) return;
                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IEnumerable<DisplayConfig> Justifications => _justifications;

        private void ConnectionStateProviderOnConnectionStateChanged(object sender, EventArgs e)
        {
            UpdateConstraintLevel();
        }

        private void CurrentCapabilityProviderOnCurrentCapabilityChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }

        private void GetDisplayConfigurationOnDisplayConfigurationChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            // Cleared first so that a monitor justification from an earlier evaluation does not
            // survive a change in connection or capability.
            _justifications.Clear();

            if (!_connectionStateProvider.Connected)
            {
                this.LogDebug("Engine not connected");
                ConstraintLevel = _constraintAttribute.FalseValue;
                return;
            }

            // The checks run in a fixed order. A disconnected engine gives FalseValue whatever is
            // enabled, and an enabled Presence bit gives TrueValue without looking at UserPresence
            // or monitors.
            if ((_trackingDeviceCapabilityProvider.EnabledDeviceCapability & DeviceCapability.Presence) !=
                DeviceCapability.None)
            {
                ConstraintLevel = _constraintAttribute.TrueValue;
                return;
            }

            if ((_trackingDeviceCapabilityProvider.EnabledDeviceCapability & DeviceCapability.UserPresence) ==
                DeviceCapability.None)
            {
                ConstraintLevel = _constraintAttribute.FalseValue;
                return;
            }

            // Reached only when UserPresence is enabled and Presence is not. Any monitor count
            // other than one, such as 2 or 0, gives FalseValue with the MultipleMonitorsPresent
            // justification.
            if (_getDisplayConfiguration.GetNumberOfPhysicalMonitors() == 1)
            {
                ConstraintLevel = _constraintAttribute.TrueValue;
            }
            else
            {
                ConstraintLevel = _constraintAttribute.FalseValue;
                _justifications.Add(DisplayConfig.MultipleMonitorsPresent);
            }

            JustificationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
