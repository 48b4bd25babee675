/*
 * Creates constraints whose level is copied once from the attribute and never changes afterwards.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class PredefinedConstraintFactory : IConstraintFactory<PredefinedConstraintAttribute>
    {
        public IConstraint CreateConstraint(PredefinedConstraintAttribute constraintAttribute)
        {
            return new PredefinedConstraint(constraintAttribute);
        }
    }

    /// <summary>
    /// A fixed constraint marked permanent; its level cannot change after construction.
    /// </summary>
    public class PredefinedConstraint : IConstraint
    {
        public PredefinedConstraint(PredefinedConstraintAttribute predefinedConstraintAttribute)
        {
            ConstraintLevel = predefinedConstraintAttribute.ConstraintLevel;
        }

        public ConstraintLevel ConstraintLevel { get; }

        public event EventHandler ConstraintLevelChanged
        {
            // Adding a handler throws NotSupportedException; removing one does nothing.
            add => throw new NotSupportedException();
            remove { }
        }

        public bool IsPermanent { get; } = true;
    }
}
