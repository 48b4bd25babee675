namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// This enum defines how WindowsControl activation of general windows controls is made.
    /// </summary>
    public enum WindowsControlMode
    {
        /// <summary>
        /// Standard mouse emulation, mouse down and mouse up events are sent on the location of the gaze. Also the
        /// basic click functionality known from touch emulation as the user looks of the screen for a short period of
        /// time is supported.
        /// </summary>
        MouseEmulation,

        /// <summary>
        /// Standard mouse emulation is supported in combination with an internal WindowsControl-renderer doing 
        /// emulated mouse selections of general windows controls. This implies that a general windows control can be 
        /// selected without the gaze point being within the activated control. The WindowsControl-renderer is showing 
        /// selectable highlighted rectangles at the correct locations. The WindowsControl-renderer uses both gaze 
        /// estimation as well as user interface objects to determine the location of the rectangles.
        /// </summary>
        GazeSelection
    }
}
