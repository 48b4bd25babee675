/*
 * Maps display rotation validity to a constraint level. The attribute supplies the level to use
 * when rotation is valid (TrueValue) and when it is invalid (FalseValue), and the detector
 * supplies the current validity and a change event. The constructor seeds the level first and then
 * subscribes, so every later rotation change recomputes it. The factory hands its one detector to
 * each constraint it creates.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.TrackingDevice.DisplayRotation;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class DisplayRotationConstraint : IConstraint
    {
        private DisplayRotationConstraintAttribute _constraintAttribute;
        private IDisplayRotationDetector _displayRotationDetector;
        private ConstraintLevel _constraintLevel;

        /// <summary>
        /// The level follows the display rotation at runtime, so the constraint is never permanent.
        /// </summary>
        public bool IsPermanent => false;

        public DisplayRotationConstraint(DisplayRotationConstraintAttribute constraintAttribute,
            IDisplayRotationDetector displayRotationDetector)
        {
            _constraintAttribute = constraintAttribute;
            _displayRotationDetector = displayRotationDetector;
            // No handler can be attached to ConstraintLevelChanged yet, so this initial level is
            // set without anyone being notified.
            UpdateConstraintLevel(_displayRotationDetector.IsDisplayRotationValid);
            _displayRotationDetector.RotationChanged += RotationChanged_UpdateConstraintLevel;
        }

        public ConstraintLevel ConstraintLevel
        {
            get { return _constraintLevel; }
            set
            {
                // Only a real change raises ConstraintLevelChanged. For example, two rotation
                // events that both report valid produce at most one notification.
                if (value == _constraintLevel)
                {
                    return;
                }
                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ConstraintLevelChanged;

        private void RotationChanged_UpdateConstraintLevel(object sender, EventArgs e)
        {
            UpdateConstraintLevel(_displayRotationDetector.IsDisplayRotationValid);
        }

        private void UpdateConstraintLevel(bool isRotationValid)
        {
            ConstraintLevel = isRotationValid
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
        }
    }

    public class DisplayRotationConstraintFactory : IConstraintFactory<DisplayRotationConstraintAttribute>
    {
        private readonly IDisplayRotationDetector _displayRotationDetector;

        public DisplayRotationConstraintFactory(IDisplayRotationDetector displayRotationDetector)
        {
            _displayRotationDetector = displayRotationDetector;
        }

        public IConstraint CreateConstraint(DisplayRotationConstraintAttribute constraintAttribute)
        {
            return new DisplayRotationConstraint(constraintAttribute, _displayRotationDetector);
        }
    }
}
