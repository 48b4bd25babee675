/*
 * Permanent constraint whose level is assigned by its creator; handlers are silently dropped, so
 * changing the level later notifies no one.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;

namespace Tobii.EyeX.Interaction.Core.Constraints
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
