namespace Tobii.GazeViewer.Recorder
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using Tobii.EyeX.Common.Utils;
    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.ScreenCapture;
    using Tobii.GazeViewer.Common.Settings;
    using Tobii.GazeViewer.Common.Time;
    using ZalreRia.SharedComponents.Logging;

    /// <summary>
    /// Takes screenshots of the display area at a fixed rate while recording and saves them as
    /// JPEG files in the recording's screenshot folder; each one is added to the
    /// ScreenshotPropertiesList with its time.
    /// </summary>
    public sealed class NativeScreenshotScreenRecorder : IScreenRecorder
    {
        private readonly NativeScreenshotProvider _screenshotProvider;
        private readonly IDisplayAreaProvider _displayAreaProvider;
        private readonly TimeProvider _timeProvider;
        private readonly int _periodMilliseconds;
        private readonly object _captureLock = new object();
        private readonly List<long> _timestamps = new List<long>();
        private Timer _timer;
        private string _directory;

        public NativeScreenshotScreenRecorder(NativeScreenshotProvider screenshotProvider, ISettingsStore settingsStore, IDisplayAreaProvider displayAreaProvider, TimeProvider timeProvider, int framerate)
        {
            _screenshotProvider = screenshotProvider;
            _displayAreaProvider = displayAreaProvider;
            _timeProvider = timeProvider;
            _periodMilliseconds = 1000 / Math.Max(framerate, 1);
        }

        public IList<long> ImageSequenceTimestamps
        {
            get
            {
                lock (_captureLock)
                {
                    return _timestamps.ToArray();
                }
            }
        }

        public void StartRecording(string recordingId)
        {
            lock (_captureLock)
            {
                _timestamps.Clear();
                ScreenshotPropertiesList.Instance.Clear();
                _directory = Utilities.GetScreenshotsDirectoryName(recordingId);
                Directory.CreateDirectory(_directory);
            }

            // The first screenshot is taken at once.
            _timer = new Timer(OnTimer, null, 0, _periodMilliseconds);
        }

        public void StopRecording(Action stoppedCallback)
        {
            var timer = _timer;
            _timer = null;
            if (timer != null)
            {
                // Waits for a screenshot being taken, so the sequence is complete when told.
                using (var stopped = new ManualResetEvent(false))
                {
                    timer.Dispose(stopped);
                    stopped.WaitOne();
                }
            }

            stoppedCallback();
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTimer(object state)
        {
            // A screenshot still being taken makes this tick pass.
            if (!System.Threading.Monitor.TryEnter(_captureLock))
            {
                return;
            }

            try
            {
                var timestamp = _timeProvider.ElapsedMicroseconds;
                var region = new Rect(_displayAreaProvider.UpperLeftCornerPixelPoint.X, _displayAreaProvider.UpperLeftCornerPixelPoint.Y, _displayAreaProvider.PixelWidth, _displayAreaProvider.PixelHeight);
                using (var bitmap = _screenshotProvider.CaptureScreenRegionToBitmap(region))
                {
                    if (bitmap == null)
                    {
                        return;
                    }

                    var path = Path.Combine(_directory, timestamp.ToString(CultureInfo.InvariantCulture) + ".jpg");
                    bitmap.Save(path, ImageFormat.Jpeg);
                    _timestamps.Add(timestamp);
                    ScreenshotPropertiesList.Instance.Add(new ScreenshotProperties(timestamp, path));
                }
            }
            catch (Exception e)
            {
                Log.Error("Could not take a screenshot.", e);
            }
            finally
            {
                System.Threading.Monitor.Exit(_captureLock);
            }
        }
    }
}
