/*
 * Three driver check outcomes; None is zero, the enum default.
 */
namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    public enum SynapticsTouchpadDriverError
    {
        None,
        DriverNotExisting,
        DriverVersionIsOld
    }
}
