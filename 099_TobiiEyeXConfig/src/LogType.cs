namespace Tobii.EyeX.Config
{
    /// <summary>
    /// The log entry type
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Explicit values keep the numbering stable for values that come from native code.
        /// </summary>
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
