/*
 * Builds a KeyboardLightConstraint for an attribute, always starting at the attribute's
 * FalseValue.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class KeyboardLightConstraintFactory : IConstraintFactory<KeyboardLightConfigConstraintAttribute>
    {
        public IConstraint CreateConstraint(KeyboardLightConfigConstraintAttribute constraintAttribute)
        {
            // The level is fixed here from FalseValue, and the created constraint never raises a
            // change event.
            return new KeyboardLightConstraint{ConstraintLevel = constraintAttribute.FalseValue};
        }
    }
}
