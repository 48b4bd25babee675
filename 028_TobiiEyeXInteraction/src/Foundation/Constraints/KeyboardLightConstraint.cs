/*
 * A constraint whose level is set from outside and which is marked permanent. Subscriptions to
 * ConstraintLevelChanged are accepted but dropped, so no handler is ever called.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class KeyboardLightConstraint : IConstraint
    {
        public event EventHandler ConstraintLevelChanged
        {
            add { }
            remove { }
        }
        public ConstraintLevel ConstraintLevel { get; set; }
        public bool IsPermanent => true;
    }
}
