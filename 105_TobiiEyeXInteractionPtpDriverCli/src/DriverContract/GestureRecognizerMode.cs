/*
 * Modes sent to the driver, marshalled as their integer values 0 and 1.
 */
namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverContract
{
    public enum GestureRecognizerMode
    {
        Normal,
        ThresholdSmallMovements
    }
}
