namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
    /// <summary>
    /// Plays a heat map forward in time, older samples fading out.
    /// </summary>
    public interface IHeatmapPlayer
    {
        HeatmapIntensityMap ConstructIntensityMapForVideoFrame(long frame);

        void ResetPlayer();
    }
}
