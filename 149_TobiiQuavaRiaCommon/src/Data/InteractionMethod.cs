namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Input method used for interaction; Scanning stands for switch input.
    /// </summary>
    public enum InteractionMethod
    {
        EyeTracking,
        Mouse,
        TouchScreen,
        Scanning, // i.e. same as switch.
        HeadMouse
    }
}
