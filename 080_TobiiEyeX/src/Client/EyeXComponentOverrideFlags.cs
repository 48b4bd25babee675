namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Overridables EyeX component properties that can be set via <see cref="Context.Initialize"/>.
    /// </summary>
    /// <seealso cref="Context.Initialize"/>
    [System.CLSCompliant(true)]
    [System.Flags]
    public enum EyeXComponentOverrideFlags
    {
        /// <summary>
        /// No override.
        /// </summary>
        None = 0,

        /// <summary>
        /// Overriding the logging model by implementing <see cref="ILoggingModel"/>.
        /// </summary>
        /// <seealso cref="ILoggingModel"/>
        LoggingModel = 1 << 0,

        /// <summary>
        /// Overriding the memory model by implementing <see cref="IMemoryModel"/>.
        /// </summary>
        /// <seealso cref="IMemoryModel"/>
        MemoryModel = 1 << 1,

        /// <summary>
        /// Overriding the threading model by implementing <see cref="IThreadingModel"/>.
        /// </summary>
        /// <seealso cref="IThreadingModel"/>
        TheadingModel = 1 << 2,

        /// <summary>
        /// Overriding the scheduling model by implementing <see cref="ISchedulingModel"/>.
        /// </summary>
        /// <seealso cref="ISchedulingModel"/>
        SchedulingModel = 1 << 3,
    }
}
