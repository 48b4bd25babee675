/*
 * A constraint attribute that adds no members beyond those ConstraintAttribute declares.
 */
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    public class PrecisionTouchpadConstraintAttribute : ConstraintAttribute
    {
        public PrecisionTouchpadConstraintAttribute()
        {
        }
    }
}
