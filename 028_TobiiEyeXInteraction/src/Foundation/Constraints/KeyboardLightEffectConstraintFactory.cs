/*
 * Creates a KeyboardLightEffectConstraint per attribute, all sharing the one ICanUseKeyboardLight
 * given to the factory. Each created constraint therefore reacts to the same availability events.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class KeyboardLightEffectConstraintFactory : IConstraintFactory<KeyboardLightEffectConfigConstraintAttribute>
    {
        private readonly ICanUseKeyboardLight _keyboardLightEnabler;

        public KeyboardLightEffectConstraintFactory(ICanUseKeyboardLight keyboardLightEnabler)
        {
            _keyboardLightEnabler = keyboardLightEnabler;
        }
        public IConstraint CreateConstraint(KeyboardLightEffectConfigConstraintAttribute constraintAttribute)
        {
            // Each call returns a new constraint, which subscribes to availability events in its
            // constructor.
            return new KeyboardLightEffectConstraint(constraintAttribute, _keyboardLightEnabler);
        }
    }
}
