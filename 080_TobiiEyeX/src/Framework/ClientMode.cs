namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the interaction client's mode.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum ClientMode
    {
        /// <summary>
        /// Interaction client's mode is normal agent.
        /// </summary>
        Agent = 1,

        /// <summary>
        /// Interaction client's mode is diagnostics.
        /// </summary>
        /// <remarks>
        /// See <see cref="QueryDiagnostics(DiagnosticsProperty, DiagnosticsCallback)"/> for more information.
        /// </remarks>
        Diagnostics = 2
    }
}
