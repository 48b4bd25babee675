/*
 * Which screen side the gaze selection taskbar docks to.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum GazeSelectionTaskbarDockSide
    {
        Right,
        Left,
    }
}
