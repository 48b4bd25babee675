/*
 * Sets its level from an ICanUseKeyboardLight check: TrueValue when Check returns true, FalseValue
 * otherwise. The constructor subscribes to KeyboardLightAvailabilityChanged and evaluates once,
 * and each later event repeats the check. ConstraintLevelChanged fires only when the level
 * actually changes.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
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
            keyboardLightEnabler.KeyboardLightAvailabilityChanged += OnKeyboardLightAvailabilityChanged;
            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel
        {
            get { return _constraintLevel; }
            // This setter is public, so outside code can override the level. The next availability
            // event recomputes the level from Check and overwrites that value.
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

        /// <summary>
        /// Reported as permanent, though the level still follows each availability event.
        /// </summary>
        public bool IsPermanent { get; } = true;

        private void UpdateConstraintLevel()
        {
            ConstraintLevel = _keyboardLightEnabler.Check()
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
        }

        private void OnKeyboardLightAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }
    }
}
