namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the type of request.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum RequestType
    {
        /// <summary>
        /// A command request.
        /// </summary>
        Command = 1,

        /// <summary>
        /// A custom request.
        /// </summary>
        Custom = 0x00989680 // arbitrary value
    }
}
