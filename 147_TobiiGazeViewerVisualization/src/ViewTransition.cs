/*
 * Lists the view changes or shutdown modes a view model may request.
 */
namespace Tobii.GazeViewer.Visualization
{
    public enum ViewTransition
    {
        Shutdown,
        ShutdownForced,
        ShowSettings,
        ShowTip,
        ShowRecorder,
        ShowVisualization
    }
}
