namespace Tobii.EyeX.Interaction.Modules.Presence
{
    using System;

    /// <summary>
    /// The thread execution state.
    /// </summary>
    [Flags]
    public enum ThreadExecutionState : uint
    {
        /// <summary>
        /// Away mode required.
        /// </summary>
        ES_AWAYMODE_REQUIRED = 0x00000040,

        /// <summary>
        /// Continuous state.
        /// </summary>
        ES_CONTINUOUS = 0x80000000,

        /// <summary>
        /// Display required.
        /// </summary>
        ES_DISPLAY_REQUIRED = 0x00000002,

        /// <summary>
        /// System is required.
        /// </summary>
        ES_SYSTEM_REQUIRED = 0x00000001
    }
}
