namespace Tobii.GazeViewer.Visualization
{
    using System.Windows;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.Settings;

    /// <summary>
    /// The sizes the visualisations are made in: the gaze plot at the display's pixel size, the
    /// heat map at half of it, which keeps its brush work small.
    /// </summary>
    public class SettingsHelper
    {
        private const double HeatmapScale = 0.5;

        private readonly IDisplayAreaProvider _displayAreaProvider;

        public SettingsHelper(ISettingsStore settingsStore, IDisplayAreaProvider displayAreaProvider)
        {
            _displayAreaProvider = displayAreaProvider;
        }

        public Size FullSize
        {
            get { return new Size(_displayAreaProvider.PixelWidth, _displayAreaProvider.PixelHeight); }
        }

        public Size HeatmapResolution
        {
            get { return new Size(_displayAreaProvider.PixelWidth * HeatmapScale, _displayAreaProvider.PixelHeight * HeatmapScale); }
        }
    }
}
