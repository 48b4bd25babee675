/*
 * Identifies the application windows, with None meaning no window.
 */
namespace Tobii.GazeViewer.Visualization
{
    public enum Window
    {
        None,
        Settings,
        Tip,
        Recorder,
        Visualization,
        License,
    }
}
