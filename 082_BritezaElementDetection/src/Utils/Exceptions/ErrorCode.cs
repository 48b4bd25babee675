namespace Briteza.ElementDetection.Utils.Exceptions
{
    /// <summary>
    /// Values match HRESULT-style failure codes, so the enum is backed by uint to hold values above
    /// int's range.
    /// </summary>
    public enum ErrorCode : uint
    {
        /// <summary>
        /// Zero marks no failure; every other member has the high bit set.
        /// </summary>
        None = 0,
        /// <summary>
        /// The element is not yet enabled for user interaction.
        /// </summary>
        ElementNotEnabled = 0x80040200,
        /// <summary>
        /// Currently the element is not available in the control tree.
        /// </summary>
        ElementNotAvailable = 0x80040201,
        /// <summary>
        /// Currently the element does not have any clickable point in the control tree.
        /// </summary>
        NoClickablePoint = 0x80040202,
        /// <summary>
        /// The required proxy assembly is not found in the .NET GAC.
        /// </summary>
        ProxyAssemblyNotLoaded = 0x80040203,
        /// <summary>
        /// The pattern or function is not yet supported.
        /// </summary>
        NotSupported = 0x80040204,
        /// <summary>
        /// Failed to complete the task within specified timeout interval.
        /// </summary>
        Timeout = 0x80131505,
        /// <summary>
        /// The operation is not available.
        /// </summary>
        InvalidOperation = 0x80131509,
    }
}
