namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots
{
    using Tobii.GazeViewer.Common.Time;

    /// <summary>
    /// The gaze plot of the fixations within a time interval, as it stands at a moment.
    /// </summary>
    public interface IGazePlotImage
    {
        void SetTimeInterval(TimeInterval interval);

        IGazePlotCollection ConstructGazePlotForStaticFrame(long frame);
    }
}
