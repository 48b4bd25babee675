/*
 * Wraps each attribute in a new PredefinedConstraint, so the level is exactly what the attribute
 * declares.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class PredefinedConstraintFactory : IConstraintFactory<PredefinedConstraintAttribute>
    {
        public IConstraint CreateConstraint(PredefinedConstraintAttribute constraintAttribute)
        {
            return new PredefinedConstraint(constraintAttribute);
        }
    }
}
