namespace Tobii.GazeViewer.Common
{
    /// <summary>
    /// Where gaze data comes from (-source argument), and the Leaptop installations that offer only
    /// some of the eye tracker settings applications.
    /// </summary>
    public enum SourceContext
    {
        NoDevice,
        Mouse,
        EyeX,
        Tec,
        LeaptopOnly,
        LeaptopEngineOnly
    }
}
