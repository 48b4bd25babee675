namespace Tobii.EyeX.Client
{
    /// <summary>
    /// A flags-type enum describing the support scheduling modes. Please refer to the 
    /// <see cref="ISchedulingModel"/> interface for more information.
    /// </summary>
    [System.CLSCompliant(true)]
    [System.Flags]
    public enum SchedulingMode
    {
        /// <summary>
        /// Direct scheduling.
        /// </summary>
        Direct = 1 << 0,

        /// <summary>
        /// User frame scheduling.
        /// </summary>
        UserFrame = 1 << 1,

        /// <summary>
        /// Custom scheduling.
        /// </summary>
        Custom = 3,
    }
}
