/*
 * Creates one PrecisionTouchpadConstraint per attribute; the factory needs no dependencies, and
 * the constraint it returns keeps a fixed level.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class PrecisionTouchpadConstraintFactory : IConstraintFactory<PrecisionTouchpadConstraintAttribute>
    {
        public IConstraint CreateConstraint(PrecisionTouchpadConstraintAttribute constraintAttribute)
        {
            return new PrecisionTouchpadConstraint(constraintAttribute);
        }
    }
}
