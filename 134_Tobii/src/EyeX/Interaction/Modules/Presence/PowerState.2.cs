namespace Tobii.EyeX.Interaction.Modules.Presence
{
    /// <summary>
    /// Power state.
    /// </summary>
    public enum PowerState
    {
        /// <summary>
        /// Lit state.
        /// </summary>
        Lit,

        /// <summary>
        /// Dimmed state.
        /// </summary>
        Dimmed,

        /// <summary>
        /// The display turned off state.
        /// </summary>
        DisplayTurnedOff,

        /// <summary>
        /// The session locked state.
        /// </summary>
        SessionLocked,

        /// <summary>
        /// The none state.
        /// </summary>
        None
    }
}
