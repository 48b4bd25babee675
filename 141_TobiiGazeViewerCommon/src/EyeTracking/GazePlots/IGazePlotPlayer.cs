namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots
{
    /// <summary>
    /// Plays a gaze plot forward in time, older fixations fading out.
    /// </summary>
    public interface IGazePlotPlayer
    {
        IGazePlotCollection ConstructGazePlotForVideoFrame(long timestamp);

        void ResetPlayer();
    }
}
