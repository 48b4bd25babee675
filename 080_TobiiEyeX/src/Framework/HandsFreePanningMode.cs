namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the hands free panning mode.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum HandsFreePanningMode
    {
        /// <summary>
        /// Unlike most enums here, this starts at 0, so a zeroed value is Default.
        /// </summary>
        Default = 0,
        AlwaysEnabled = 1,
        AlwaysDisabled = 2
    }
}
