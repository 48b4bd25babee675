namespace Tobii.EyeX.Common.Interop
{
    /// <summary>
    ///     Global error identifiers
    /// </summary>
    /// <remarks>
    ///     Inspired by: http://www.codeproject.com/KB/cpp/SystemErrorList.aspx?msg=3775765
    /// </remarks>
    public static class WinError
    {
        /// <summary>
        ///     Error identifier, no error.
        /// </summary>
        public const uint S_OK = 0;

        /// <summary>
        ///     The data area passed to a system call is too small.
        /// </summary>
        public const int ErrorInsufficientBuffer = 122;

        /// <summary>
        ///     No more matches.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public const int ErrorNoMoreItems = 259;
    }
}
