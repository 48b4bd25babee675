namespace Tobii.EyeX.Common
{
    /// <summary>
    ///     Provides flags for retrieving the binary type.
    /// </summary>
    public enum ProcessImageType
    {
        /// <summary>
        ///     Unknown process image type.
        /// </summary>
        /// <remarks>
        ///     Can occur for most processes running on a 32-bit OS. Not enough information.
        /// </remarks>
        Unknown = 0, 

        /// <summary>
        ///     A 32-bit Windows-based application running under 32-bit Windows on x86 processor.
        /// </summary>
        X86 = 1, 

        /// <summary>
        ///     A 64-bit Windows-based application.
        /// </summary>
        X64 = 2
    }
}
