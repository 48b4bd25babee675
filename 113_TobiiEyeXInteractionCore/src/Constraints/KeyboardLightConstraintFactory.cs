/*
 * Builds a KeyboardLightConstraint fixed at the attribute's FalseValue; no other attribute value
 * is read, and each call returns a new instance.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class KeyboardLightConstraintFactory : IConstraintFactory<KeyboardLightConfigConstraintAttribute>
    {
        public IConstraint CreateConstraint(KeyboardLightConfigConstraintAttribute constraintAttribute)
        {
            return new KeyboardLightConstraint { ConstraintLevel = constraintAttribute.FalseValue };
        }
    }
}
