/*
 * Collects gaze samples as pixel points and lazily builds one HeatmapImage from them. AddData
 * turns normalized display coordinates into pixels of the current heatmap size. The first call to
 * SetTimeInterval, GenerateHeatmapImage or GenerateHeatmapPlayer builds the image from the points
 * gathered so far, and both generators return that same object. ClearData and a size change drop
 * the points and dispose the image, so the next request builds a new one. The constructor reads
 * the brush radius and minimal intensity from settings and rescales them to the heatmap's
 * resolution.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.Settings;
using Tobii.GazeViewer.Common.Time;

namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
    public class Heatmap : IDisposable
    {
        private readonly List<TimestampedPoint> _heatMapData;
        private readonly HeatmapBrush _brush;
        private readonly double _minimalIntensity;

        private Size _heatmapSize;
        private HeatmapImage _heatmapImage;

        #region Constructor

        /// <summary>
        /// Both settings are rescaled by the ratio of heatmap height to display pixel height.
        /// Example: a setting of 20 with heatmap height 540 and display height 1080 gives ratio 0.5
        /// and radius ceil(10) = 10, tripled to 30. The minimal intensity is divided by 0.5 × 0.5,
        /// so it becomes four times the setting.
        /// </summary>
        public Heatmap(Size heatmapSize, ISettingsStore settingsStore, IDisplayAreaProvider displayAreaProvider)
        {
            var brushRadiusInPixels =
                settingsStore.GetValueOrDefault<int>(GazeViewerSettings.HeatmapBrushSize);

            var minimalIntensity =
                settingsStore.GetValueOrDefault<double>(GazeViewerSettings.HeatmapMinimalIntensity);

            var displayAreaHeightInPx = heatmapSize.Height / displayAreaProvider.PixelHeight;
            var brushRadiusPixels = (int) Math.Ceiling(brushRadiusInPixels * displayAreaHeightInPx);

            //Intensity is measured relative to the display area to make it independent
            //from the resolution of the underlying heatmap image.
            //Remember that the minimal intensity trigger value is provided for the centre of the brush.
            var minimalIntensityByArea = minimalIntensity / (displayAreaHeightInPx * displayAreaHeightInPx);

            //We need to produce a brush large enough that it will not in any way affect the intensity
            //in the centre of the brush, even if it is placed in the very corners of the generated image.
            brushRadiusPixels *= 3;

            _heatmapSize = heatmapSize;
            _brush = new HeatmapBrush(brushRadiusPixels);
            _heatMapData = new List<TimestampedPoint>();
            _minimalIntensity = minimalIntensityByArea;
            SecondsUntilHeatmapFade = settingsStore.GetValueOrDefault<int>(GazeViewerSettings.SecondsUntilFade);
            TimeInterval = new TimeInterval(long.MinValue, long.MaxValue);
        }

        #endregion //Constructor

        #region Properties

        public Size HeatmapSize
        {
            get { return _heatmapSize; }
            // Stored points are pixel positions in the old size, so a new size discards them
            // together with the image built from them.
            set //this is required for smart exporter
            {
                _heatmapSize = value;
                ClearData();
            }
        }

        public TimeInterval TimeInterval { get; private set; }
        public int SecondsUntilHeatmapFade { get; set; }

        #endregion //Properties

        #region Public methods

        public void AddData(CoordinateData gazeData)
        {
            if (!gazeData.IsValid)
            {
                return;
            }

            // Example: width 800 and normalized X 0.25 give pixel 200. Invalid samples were
            // already dropped above.
            var displayX = (int) Math.Round(_heatmapSize.Width*gazeData.NormalizedDisplayCoordinate.X);
            var displayY = (int) Math.Round(_heatmapSize.Height*gazeData.NormalizedDisplayCoordinate.Y);

            // Points are appended in arrival order, and HeatmapImage walks them in that order.
            _heatMapData.Add(new TimestampedPoint(gazeData.Timestamp, displayX, displayY));
        }

        public bool HasData()
        {
            return _heatMapData.Count > 0;
        }

        public void ClearData()
        {
            _heatMapData.Clear();

            if (_heatmapImage != null)
            {
                _heatmapImage.Dispose();
                _heatmapImage = null;
            }
        }

        public void SetTimeInterval(TimeInterval interval)
        {
            // TimeInterval starts as (MinValue, MaxValue), so the first call with any other
            // interval reaches the image.
            if (TimeInterval.Equals(interval))
                return;

            // The image has to exist before the interval can be handed to it, so this call also
            // snapshots the current points.
            EnsureHeatmapImageIsGenerated();
            _heatmapImage.SetTimeInterval(interval);
            TimeInterval = interval;
        }

        public IHeatmapImage GenerateHeatmapImage()
        {
            EnsureHeatmapImageIsGenerated();
            return _heatmapImage;
        }

        public IHeatmapPlayer GenerateHeatmapPlayer()
        {
            EnsureHeatmapImageIsGenerated();
            return _heatmapImage;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if (!disposeManaged || _heatmapImage == null) return;

            _heatmapImage.Dispose();
            _heatmapImage = null;
        }

        #endregion //Public methods

        #region Private methods

        /// <summary>
        /// The image copies the point list when it is created, so points added afterwards stay out
        /// of it until ClearData or a size change discards it.
        /// </summary>
        private void EnsureHeatmapImageIsGenerated()
        {
            if (_heatmapImage == null)
            {
                _heatmapImage = new HeatmapImage((int) _heatmapSize.Width,
                                                 (int) _heatmapSize.Height,
                                                 _minimalIntensity,
                                                 _brush,
                                                 _heatMapData);
            }
        }

        #endregion //Private methods
    }
}
