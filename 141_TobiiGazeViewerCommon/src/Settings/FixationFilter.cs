namespace Tobii.GazeViewer.Common.Settings
{
    /// <summary>
    /// The filter that finds the fixations in recorded gaze data.
    /// </summary>
    public enum FixationFilter
    {
        Simple,
        BasicIvt
    }
}
