/*
 * Maps the rotation detector's IsDisplayRotationValid to the attribute's TrueValue or FalseValue.
 * The level is computed once in the constructor and again on each RotationChanged event.
 * ConstraintLevelChanged fires only when the value actually changes.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.TrackingDevice.DisplayRotation;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class DisplayRotationConstraint : IConstraint
    {
        private DisplayRotationConstraintAttribute _constraintAttribute;
        private IDisplayRotationDetector _displayRotationDetector;
        private ConstraintLevel _constraintLevel;

        public bool IsPermanent => false;

        public event EventHandler ConstraintLevelChanged;

        public DisplayRotationConstraint(DisplayRotationConstraintAttribute constraintAttribute,
            IDisplayRotationDetector displayRotationDetector)
        {
            _constraintAttribute = constraintAttribute;
            _displayRotationDetector = displayRotationDetector;

            // Computed before subscribing, so the first value comes from the constructor and no
            // handler can observe it yet.
            UpdateConstraintLevel(_displayRotationDetector.IsDisplayRotationValid);

            _displayRotationDetector.RotationChanged += RotationChanged_UpdateConstraintLevel;
        }

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            // This setter is public, so outside code can also set the level; it goes through the
            // same change check and event. The next RotationChanged recomputes the level and
            // overwrites such a value.
            set
            {
                if (value == _constraintLevel)
                    return;

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void RotationChanged_UpdateConstraintLevel(object sender, EventArgs e)
        {
            UpdateConstraintLevel(_displayRotationDetector.IsDisplayRotationValid);
        }

        private void UpdateConstraintLevel(bool isRotationValid)
        {
            ConstraintLevel = isRotationValid ?
                _constraintAttribute.TrueValue :
                _constraintAttribute.FalseValue;
        }
    }
}
