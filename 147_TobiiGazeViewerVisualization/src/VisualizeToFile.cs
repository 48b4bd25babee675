namespace Tobii.GazeViewer.Visualization
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.EyeTracking.GazePlots;
    using Tobii.GazeViewer.Common.EyeTracking.Heatmaps;
    using Tobii.GazeViewer.Common.ScreenCapture;
    using Tobii.GazeViewer.Common.Settings;
    using Tobii.GazeViewer.Common.Time;
    using Tobii.GazeViewer.Recorder;
    using Tobii.GazeViewer.Visualization.Export;
    using ZalreRia.SharedComponents.Logging;

    /// <summary>
    /// Exports the visualisation: the frame shown as a JPEG image, or an interval as a video of
    /// JPEG frames (Motion-JPEG AVI) made on a worker thread. Each frame is the screenshot with the
    /// visible heat map and gaze plot under a header of profile and time.
    /// </summary>
    public sealed class VisualizeToFile : IDisposable
    {
        private const int HeaderHeight = 40;
        private const int VideoFramesPerSecond = 10;

        private readonly IDisplayAreaProvider _displayAreaProvider;
        private readonly Dispatcher _dispatcher;
        private Thread _videoThread;
        private volatile bool _abortVideoWork;

        public VisualizeToFile(IDisplayAreaProvider displayAreaProvider)
        {
            _displayAreaProvider = displayAreaProvider;
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Raised on the creating thread when a video has been written.
        /// </summary>
        public event EventHandler VideoWorkIsDone;

        /// <summary>
        /// Raised on the creating thread when a video export was aborted or failed.
        /// </summary>
        public event EventHandler VideoWorkIsAborted;

        private Size FrameSize
        {
            get { return new Size(_displayAreaProvider.PixelWidth, _displayAreaProvider.PixelHeight); }
        }

        private static string Translate(string key)
        {
            return LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager.GetTranslation(key);
        }

        /// <summary>
        /// Asks where to save the frame shown and writes it there as a JPEG image. False when the
        /// user cancels or the image cannot be made.
        /// </summary>
        public bool SaveImage(bool heatmapVisible, bool gazePlotVisible, BitmapImage screenshot, ImageSource heatmap, ImageSource gazePlot, DateTime imageTime, string profile)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog
            {
                OverwritePrompt = true,
                FileName = VisualizationNameProvider.GenerateCompositeFileNameString(heatmapVisible, gazePlotVisible, Translate("HeatMap.Capitalized"), Translate("GazePlot.Capitalized"), imageTime, Translate("Visualization.ScreenCapture")),
                AddExtension = true,
                Filter = Utilities.DefaultImageFilter,
                DefaultExt = Utilities.DefaultImageExtension,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }

            var jpeg = CreateFrame(screenshot, heatmapVisible ? heatmap : null, gazePlotVisible ? gazePlot : null, profile, imageTime);
            if (jpeg == null)
            {
                return false;
            }

            try
            {
                File.WriteAllBytes(dialog.FileName, jpeg);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Error("Could not save the image " + dialog.FileName + ".", e);
                return false;
            }
        }

        /// <summary>
        /// Starts writing the video of <paramref name="interval"/> of the last recording to
        /// <paramref name="outputFile"/>; false when an export is running already. The end is told by
        /// VideoWorkIsDone or VideoWorkIsAborted.
        /// </summary>
        public bool SaveVideo(IDataRecorder dataRecorder, double lowerTimelineValue, double upperTimelineValue, TimeInterval interval, string outputFile, bool heatmapVisible, bool gazePlotVisible, string profile, System.IProgress<double> progress, System.IProgress<string> statusProgress, System.IProgress<bool> indeterminateProgress)
        {
            if (_videoThread != null && _videoThread.IsAlive)
            {
                return false;
            }

            _abortVideoWork = false;
            var heatmap = heatmapVisible ? dataRecorder.CreateHeatmap(FrameSize) : null;
            var gazePlot = gazePlotVisible ? dataRecorder.CreateGazePlot(FrameSize) : null;
            var recordingStartTime = dataRecorder.RecordingStartTime;
            var recordingStart = dataRecorder.RecordingInterval.Start;

            // Frames are rendered with WPF, which needs a thread of its own kind.
            _videoThread = new Thread(() =>
            {
                var done = WriteVideo(heatmap, gazePlot, interval, outputFile, profile, recordingStartTime, recordingStart, progress, statusProgress, indeterminateProgress);
                heatmap?.Dispose();
                _dispatcher.BeginInvoke(new Action(() => (done ? VideoWorkIsDone : VideoWorkIsAborted)?.Invoke(this, EventArgs.Empty)));
            }) { IsBackground = true, Name = "VideoExport" };
            _videoThread.SetApartmentState(ApartmentState.STA);
            _videoThread.Start();
            return true;
        }

        public void AbortVideoWork()
        {
            _abortVideoWork = true;
            if (_videoThread == null || !_videoThread.IsAlive)
            {
                VideoWorkIsAborted?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            _abortVideoWork = true;
        }

        private bool WriteVideo(Heatmap heatmap, GazePlot gazePlot, TimeInterval interval, string outputFile, string profile, DateTime recordingStartTime, long recordingStart, System.IProgress<double> progress, System.IProgress<string> statusProgress, System.IProgress<bool> indeterminateProgress)
        {
            var heatmapBuilder = new HeatmapImageBuilder(SettingsStore.Instance);
            var gazePlotBuilder = new GazePlotImageBuilder(SettingsStore.Instance, 1.0f) { Opacity = GazePlotImageBuilder.TransparentValue };
            IHeatmapPlayer heatmapPlayer = null;
            IGazePlotPlayer gazePlotPlayer = null;
            if (heatmap != null)
            {
                heatmap.SetTimeInterval(interval);
                heatmapPlayer = heatmap.GenerateHeatmapPlayer();
                heatmapPlayer.ResetPlayer();
            }

            if (gazePlot != null)
            {
                gazePlot.SetTimeInterval(interval);
                gazePlotPlayer = gazePlot.GenerateGazePlotPlayer();
                gazePlotPlayer.ResetPlayer();
            }

            var frameInterval = TimeSpan.FromSeconds(1.0 / VideoFramesPerSecond).ToMicrosecondTime();
            var frameCount = (int)(interval.Length / frameInterval) + 1;
            indeterminateProgress.Report(false);
            try
            {
                using (var writer = new MjpegAviWriter(File.Create(outputFile), (int)FrameSize.Width, (int)FrameSize.Height + HeaderHeight, VideoFramesPerSecond))
                {
                    for (var frame = 0; frame < frameCount; frame++)
                    {
                        if (_abortVideoWork)
                        {
                            break;
                        }

                        var timestamp = interval.Start + frame * frameInterval;
                        var screenshot = LoadScreenshot(timestamp);
                        var heatmapImage = heatmapPlayer != null ? heatmapBuilder.GenerateImage(heatmapPlayer.ConstructIntensityMapForVideoFrame(timestamp)) : null;
                        var gazePlotImage = gazePlotPlayer != null ? gazePlotBuilder.GenerateImage(gazePlotPlayer.ConstructGazePlotForVideoFrame(timestamp)) : null;
                        var time = recordingStartTime + TimeProviderExtensions.FromMicrosecondTime(timestamp - recordingStart);
                        var jpeg = CreateFrame(screenshot, heatmapImage, gazePlotImage, profile, time);
                        if (jpeg == null)
                        {
                            return false;
                        }

                        writer.AddFrame(jpeg);
                        progress.Report(100.0 * (frame + 1) / frameCount);
                        statusProgress.Report((frame + 1) + " / " + frameCount);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Error("Could not write the video " + outputFile + ".", e);
                return false;
            }

            if (_abortVideoWork)
            {
                File.Delete(outputFile);
                return false;
            }

            return true;
        }

        private static BitmapImage LoadScreenshot(long timestamp)
        {
            var list = ScreenshotPropertiesList.Instance;
            var screenshot = list.Get(list.FindClosestIndex(timestamp));
            if (screenshot == null || !File.Exists(screenshot.Path))
            {
                return Utilities.DefaultImage;
            }

            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(screenshot.Path);
            image.EndInit();
            image.Freeze();
            return image;
        }

        private byte[] CreateFrame(ImageSource screenshot, ImageSource heatmap, ImageSource gazePlot, string profile, DateTime time)
        {
            var generator = new VideoFrameGenerator(LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager);
            return generator.GetBytesFromVideoFrameEncoder(generator.CreateVideoFrameAsEncoder(screenshot, heatmap, gazePlot, profile, time, FrameSize, HeaderHeight));
        }
    }
}
