/*
 * Reply read from the driver for each detected gesture, holding its type.
 */
namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverContract
{
    public struct GestureData
    {
        public GestureType GestureType;
    }
}
