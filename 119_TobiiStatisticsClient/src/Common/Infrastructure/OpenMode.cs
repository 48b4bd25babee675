namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Used when opening a file.
    /// </summary>
    public enum OpenMode
    {
        /// <summary>
        /// Read
        /// </summary>
        Read = 0,

        /// <summary>
        /// Overwrite existing
        /// </summary>
        Overwrite = 1,

        /// <summary>
        /// Create file and append data
        /// </summary>
        Append = 2
    }
}
