namespace Tobii.Licensing
{
    /// <summary>
    /// Numeric values may be persisted in configuration; keep them fixed when adding members.
    /// </summary>
    public enum StorageStrategy
    {
        /// <summary>
        /// Use QLM native registry storage.
        /// </summary>
        QlmRegistry = 0,

        /// <summary>
        /// Use QLM native file system storage.
        /// </summary>
        QlmFile = 1,

        /// <summary>
        /// Use Tobii custom file storage.
        /// </summary>
        TobiiFile = 2
    }
}
