namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Log targets.
    /// </summary>
    [System.CLSCompliant(true)]
    [System.Flags]
    public enum LogTarget
    {
        /// <summary>
        /// No target.
        /// </summary>
        None = 0,

        /// <summary>
        /// Output to the console.
        /// </summary>
        Console = 1 << 0,

        /// <summary>
        /// Output to trace listeners.
        /// </summary>
        Trace = 1 << 1,

        /// <summary>
        /// Output to a custom target.
        /// </summary>
        Custom = 1 << 2,
    }
}
