/*
 * Where the gaze selection keyboard docks, or that it is hidden.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum GazeSelectionKeyboardDockSide
    {
        NotVisible,
        Top,
        Bottom,
    }
}
