namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Describes the availability of EyeX Engine on the system.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum EyeXAvailability
    {
        /// <summary>
        /// EyeX Engine is not available on the system.
        /// </summary>
        NotAvailable = 1,

        /// <summary>
        /// EyeX Engine is available on the system, but is not currently running.
        /// </summary>
        NotRunning = 2,

        /// <summary>
        /// EyeX Engine is currently running on the system.
        /// </summary>
        Running = 3,
    }
}
