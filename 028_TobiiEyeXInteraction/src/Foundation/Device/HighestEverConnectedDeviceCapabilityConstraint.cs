/*
 * Turns the highest device capability ever connected into a ConstraintLevel chosen by an
 * attribute. It re-evaluates whenever the capability provider reports a change and raises
 * ConstraintLevelChanged only when the level actually differs.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class HighestEverConnectedDeviceCapabilityConstraint : IConstraint
    {
        private readonly HighestEverConnectedTrackingDeviceCapabilityConstraintAttribute _constraintAttribute;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        public HighestEverConnectedDeviceCapabilityConstraint(HighestEverConnectedTrackingDeviceCapabilityConstraintAttribute constraintAttribute, ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
        {
            _constraintAttribute = constraintAttribute;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _trackingDeviceCapabilityProvider.HighestEverCapabilityChanged += HighestEverCapabilityProviderOnCurrentCapabilityChanged;

            // Computes the initial level; no one can have subscribed to ConstraintLevelChanged
            // yet, so a change here raises nothing.
            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel { get; set; }
        public bool IsPermanent => false;

        private void UpdateConstraintLevel()
        {
            var oldConstraintLevel = ConstraintLevel;

            // Subset test: with required flags 0b011 and highest 0b111, 0b111 & 0b011 = 0b011
            // equals the requirement, so the device counts as capable.
            var isCapable = (_trackingDeviceCapabilityProvider.HighestEverConnectedDeviceCapability & _constraintAttribute.DeviceCapability) == _constraintAttribute.DeviceCapability;
            // ExactMatch replaces the subset result, so the same 0b111 against 0b011 is then not
            // capable.
            if (_constraintAttribute.ExactMatch)
            {
                isCapable = _trackingDeviceCapabilityProvider.HighestEverConnectedDeviceCapability == _constraintAttribute.DeviceCapability;
            }
            ConstraintLevel = isCapable ? _constraintAttribute.TrueValue : _constraintAttribute.FalseValue;

            // Compared with the level from before this call, so repeated provider events without a
            // real change stay silent.
            if (ConstraintLevel != oldConstraintLevel)
            {
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void HighestEverCapabilityProviderOnCurrentCapabilityChanged(object sender, EventArgs e)
        {
            UpdateConstraintLevel();
        }
    }
}
