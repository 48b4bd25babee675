/*
 * Builds KeyboardLightEffectConstraint instances that share the one injected ICanUseKeyboardLight,
 * so a single availability event updates every constraint created here.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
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
            // Makes a new constraint on each call, and each one subscribes to the shared enabler.
            return new KeyboardLightEffectConstraint(constraintAttribute, _keyboardLightEnabler);
        }
    }
}
