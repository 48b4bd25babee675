/*
 * Maps the device's enabled capabilities, gated by the engine connection, onto one of two levels
 * given by an attribute. The constructor subscribes to connection and enabled-capability changes
 * and then evaluates once; each event reruns the evaluation against the providers' current values.
 * While the engine is disconnected the level is FalseValue. Otherwise the attribute's capability
 * bits are tested against the enabled ones, either by overlap or, with MatchContains, by full
 * inclusion. The ConstraintLevel setter raises ConstraintLevelChanged only on an actual change.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceCapabilityConstraint : IConstraint
    {
        private readonly TrackingDeviceCapabilityEnablabilityConstraintAttribute _constraintAttribute;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly IConnectionStateProvider _connectionStateProvider;
        private ConstraintLevel _constraintLevel;

        /// <summary>
        /// Has no setter and is never assigned here, so it reads false.
        /// </summary>
        public bool IsPermanent { get; }

        public TrackingDeviceCapabilityConstraint(TrackingDeviceCapabilityEnablabilityConstraintAttribute constraintAttribute,
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
            IConnectionStateProvider connectionStateProvider)
        {
            _constraintAttribute = constraintAttribute;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _connectionStateProvider = connectionStateProvider;

            _connectionStateProvider.ConnectionStateChanged += ConnectionStateProviderOnConnectionStateChanged;
            _trackingDeviceCapabilityProvider.EnabledCapabilityChanged +=
                CurrentCapabilityProviderOnCurrentCapabilityChanged;

            UpdateConstraintLevel();
        }

        private void ConnectionStateProviderOnConnectionStateChanged(object sender, EventArgs e)
        {
            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        private void CurrentCapabilityProviderOnCurrentCapabilityChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            // The connection check comes first, so a disconnected engine gives FalseValue whatever
            // capabilities are enabled.
            if (!_connectionStateProvider.Connected)
            {
                this.LogDebug("Engine not connected");
                ConstraintLevel = _constraintAttribute.FalseValue;
                return;
            }

            // The default test passes when any requested bit is enabled. With enabled A and
            // requested A|B the result is TrueValue, while a requested value of None never
            // matches.
            bool matchContains = (_trackingDeviceCapabilityProvider.EnabledDeviceCapability & _constraintAttribute.DeviceCapability) !=
                                 DeviceCapability.None;

            // When MatchContains is set, the test instead requires every requested bit to be enabled,
            // so the same A no longer matches A|B, while A|B|C does match A|B.
            if (_constraintAttribute.MatchContains)
            {
                // With MatchContains, a requested value of None always matches, because any
                // enabled set ANDed with None equals None.
                matchContains = (_trackingDeviceCapabilityProvider.EnabledDeviceCapability & _constraintAttribute.DeviceCapability) ==
                                _constraintAttribute.DeviceCapability;
            }
            // Assigning through the property rather than the field raises ConstraintLevelChanged
            // only when the result differs from the previous level.
            ConstraintLevel = matchContains
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
        }

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            set
            {
                if (value == _constraintLevel) return;
                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
