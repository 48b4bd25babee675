/*
 * Maps the device's available capabilities onto one of two levels given by an attribute, and
 * reevaluates whenever the provider reports a change in available capability. By default every
 * configured capability bit must be among the available ones; with ExactMatch the available set
 * must equal them. Listeners learn of a change through ConstraintLevelChanged.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceCapabilityAvailabilityConstraint : IConstraint
    {
        private readonly TrackingDeviceCapabilityAvailabilityConstraintAttribute _constraintAttribute;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private ConstraintLevel _constraintLevel;

        /// <summary>
        /// Has no setter and is never assigned here, so it reads false.
        /// </summary>
        public bool IsPermanent { get; }

        public TrackingDeviceCapabilityAvailabilityConstraint(
            TrackingDeviceCapabilityAvailabilityConstraintAttribute constraintAttribute,
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
        {
            _constraintAttribute = constraintAttribute;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;

            _trackingDeviceCapabilityProvider.AvailableCapabilityChanged += AvailableCapabilityProviderOnCurrentCapabilityChanged;

            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        private void AvailableCapabilityProviderOnCurrentCapabilityChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            // Snapshot of the prior level. In the constructor this is the default value, so the
            // first evaluation counts as a change only if its result differs from that default.
            var old = ConstraintLevel;

            bool matchContains = (_trackingDeviceCapabilityProvider.AvailableDeviceCapability & _constraintAttribute.DeviceCapability) == _constraintAttribute.DeviceCapability;

            // ExactMatch replaces the subset test. With available A|B and requested A, the subset
            // test passes but equality fails, which gives FalseValue.
            if (_constraintAttribute.ExactMatch)
            {
                matchContains = _trackingDeviceCapabilityProvider.AvailableDeviceCapability == _constraintAttribute.DeviceCapability;
            }

            _constraintLevel = matchContains
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
            // The field is set directly so that ConstraintLevelChanged is raised only once
            // below on a change.
            if (ConstraintLevel != old)
            {
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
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
