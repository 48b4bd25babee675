/*
 * Driver function numbers that DriverCommandBase packs into full control codes.
 */
namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverContract
{
    public enum FunctionCode : uint
    {
        GetFeatureReport = 4095,
        StartStopGestureDetection = 4080,
        Flush = 4081,
        SwitchMode = 4082,
    }
}
