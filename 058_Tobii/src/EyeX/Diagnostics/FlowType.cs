namespace Tobii.EyeX.Diagnostics
{
    /// <summary>
    /// Specifies to the Diagnostics tool which flow to show of the two
    /// </summary>
    public enum FlowType
    {
        /// <summary>
        /// Show the ordinary troubleshooting flow
        /// </summary>
        Troubleshoot,

        /// <summary>
        /// Show the simplified troubleshooting flow for Lite
        /// </summary>
        TroubleshootLite
    }
}
