namespace Tobii.EyeX.Config
{
    public enum MonitorRotation
    {
        /// <summary>
        /// Numbering starts at 1; the value goes to native code unchanged.
        /// </summary>
        IDENTITY = 1,
        ROTATE90 = 2,
        ROTATE180 = 3,
        ROTATE270 = 4,

        // Other names the engine's code uses for the values above.
        Rotate0 = IDENTITY,
    }
}
