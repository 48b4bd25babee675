namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
    using Tobii.GazeViewer.Common.Time;

    /// <summary>
    /// The heat map of the gaze data within a time interval, as it stands at a moment.
    /// </summary>
    public interface IHeatmapImage
    {
        void SetTimeInterval(TimeInterval interval);

        /// <summary>
        /// The intensities of all samples from the interval start up to <paramref name="frame"/>.
        /// </summary>
        HeatmapIntensityMap ConstructHeatmapForStaticFrame(long frame);
    }
}
