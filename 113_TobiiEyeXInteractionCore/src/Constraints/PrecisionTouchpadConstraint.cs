using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    /// <summary>
    /// Precision touchpad constraint with a fixed soft constraint level.
    /// </summary>
    public class PrecisionTouchpadConstraint : IConstraint
    {
        /// <summary>
        /// Kept, but it never affects the level, which is always Soft.
        /// </summary>
        private readonly PrecisionTouchpadConstraintAttribute _constraintAttribute;

        public PrecisionTouchpadConstraint(PrecisionTouchpadConstraintAttribute constraintAttribute)
        {
            _constraintAttribute = constraintAttribute;
        }

        /// <summary>
        /// Empty implementation since this constraint never changes after it's been created.
        /// </summary>
        public event EventHandler ConstraintLevelChanged { add {} remove {} }

        /// <summary>
        /// Fixed at Soft, whatever the attribute holds.
        /// </summary>
        public ConstraintLevel ConstraintLevel => ConstraintLevel.Soft;

        public bool IsPermanent { get; } = true;
    }
}
