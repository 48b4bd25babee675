namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Paused differs from Off in being a temporary state, while On makes the interaction handler
    /// active.
    /// </summary>
    public enum InteractionMode
    {
        /// <summary>
        /// Interaction handler is enabled, i.e. GazeSelection is active
        /// </summary>
        On,

        /// <summary>
        /// Interaction handler is disabled, i.e. GazeSelection is inactive and only receives data.
        /// </summary>
        Off,

        /// <summary>
        /// Interaction handler is temporarily disabled.
        /// </summary>
        Paused
    }
}
