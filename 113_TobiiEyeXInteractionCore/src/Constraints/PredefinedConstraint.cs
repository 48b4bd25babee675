/*
 * Permanent constraint whose level is copied from its attribute at construction and has no setter,
 * so it never changes afterwards.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class PredefinedConstraint : IConstraint
    {
        public bool IsPermanent { get; } = true;

        public PredefinedConstraint(PredefinedConstraintAttribute predefinedConstraintAttribute)
        {
            ConstraintLevel = predefinedConstraintAttribute.ConstraintLevel;
        }

        public ConstraintLevel ConstraintLevel { get; }

        public event EventHandler ConstraintLevelChanged
        {
            // Subscribing throws NotSupportedException, so code that attaches a handler without
            // checking IsPermanent fails; unsubscribing does nothing.
            add { throw new NotSupportedException(); }
            remove { }
        }
    }
}
