/*
 * Turns the yes/no answer of an ICanUseKeyboardLight check into the attribute's TrueValue or
 * FalseValue level. It evaluates once at construction and again on each
 * KeyboardLightAvailabilityChanged event, and raises ConstraintLevelChanged only when the level
 * differs.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class KeyboardLightEffectConstraint : IConstraint
    {
        private readonly KeyboardLightEffectConfigConstraintAttribute _constraintAttribute;
        private readonly ICanUseKeyboardLight _keyboardLightEnabler;

        private ConstraintLevel _constraintLevel;

        public KeyboardLightEffectConstraint(KeyboardLightEffectConfigConstraintAttribute constraintAttribute,
            ICanUseKeyboardLight keyboardLightEnabler)
        {
            _constraintAttribute = constraintAttribute;
            _keyboardLightEnabler = keyboardLightEnabler;

            // Subscribing before the first evaluation means every later availability change is
            // caught. Through this handler, the enabler keeps a reference to the constraint.
            keyboardLightEnabler.KeyboardLightAvailabilityChanged += OnKeyboardLightAvailabilityChanged;

            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            // Unlike the other constraints, this setter is public, so outside code can set a
            // level; that level is overwritten at the next availability event.
            set
            {
                if (_constraintLevel == value)
                {
                    return;
                }

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent => true;

        private void UpdateConstraintLevel()
        {
            ConstraintLevel = _keyboardLightEnabler.Check() ? _constraintAttribute.TrueValue : _constraintAttribute.FalseValue;
        }

        private void OnKeyboardLightAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }
    }
}
