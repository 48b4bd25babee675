/*
 * Release stages in order, with implicit values Alpha 0, Beta 1 and Production 2.
 */
namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    public enum ReleaseMaturity
    {
        Alpha,
        Beta,
        Production
    }
}
