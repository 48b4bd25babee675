namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Whether activation comes from gaze fixation or from a switch.
    /// </summary>
    public enum GazeSelectionActivationMethod
    {
        /// <summary>
        /// Fixation means using the eye tracker to let fixation start actions.
        /// </summary>
        Fixation,

        /// <summary>
        /// Switch means using a definable switch to press a button.
        /// </summary>
        Switch
    }
}
