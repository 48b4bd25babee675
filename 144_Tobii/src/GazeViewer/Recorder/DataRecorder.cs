/*
 * Coordinates one recording session across screen capture, optional sound capture and gaze data,
 * together with a shared monitor that can end the session when a time or disk-space limit is hit.
 * StartRecording raises RecordingStarted, subscribes to the monitor, builds a recording ID from
 * the local time and hands that ID to each sub-recorder before fixing the start timestamp.
 * StopRecording gives the three sub-recorders one shared callback. Only the last callback to run
 * closes RecordingInterval, computes RecordingLength and queues RecordingStopped on the dispatcher
 * captured at construction. Heatmaps and gaze plots are built afterwards from the data the gaze
 * recorder kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Tobii.EyeX.Common.Utils;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.EyeTracking;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
using Tobii.GazeViewer.Common.EyeTracking.Heatmaps;
using Tobii.GazeViewer.Common.ScreenCapture;
using Tobii.GazeViewer.Common.Settings;
using Tobii.GazeViewer.Common.SoundCapture;
using Tobii.GazeViewer.Common.Statistics;
using Tobii.GazeViewer.Common.Time;
using Tobii.GazeViewer.Recorder.Monitor;
using Tobii.Statistics.Client.Common.Sessions;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Recorder
{
    using Tobii.GazeViewer.Common.DisplayAreaHandling;

    /// <summary>
    /// Records everything about a recording, including audio, video, eye movements, etc.
    /// </summary>
    public class DataRecorder : IDataRecorder
    {
        private const int MillisecondsPerMinute = 60000;
        /// <summary>
        /// Minimum gap, in TimeProvider microseconds, between the end of one recording and the
        /// start of the next.
        /// </summary>
        private const int MicrosecondsPerSecond = 1000000;
        /// <summary>
        /// Converted with MegabytesToBytes into the monitor's free-space floor.
        /// </summary>
        private const int MinimumRequiredDiskSpaceInMegabytes = 250;

        private readonly IScreenRecorder _screenRecorder;
        private readonly IRecorder _soundRecorder;
        private readonly IUserNameProvider _userNameProvider;
        private readonly GazeDataRecorder _gazeDataRecorder;
        private readonly TimeProvider _timeProvider;
        /// <summary>
        /// Thread on which RecordingStopped is raised and monitor-triggered stops run.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Process-wide singleton, so the limits set in the constructor replace whatever any other
        /// user of the monitor configured.
        /// </summary>
        private readonly RecordingMonitor _recordingMonitor;
        private readonly ISettingsStore _settingsStore;
        private readonly IDisplayAreaProvider _displayAreaProvider;

        private bool _disposed;
        /// <summary>
        /// Set when the monitor ended the recording. It lets StopRecording proceed even if no
        /// screenshot was captured, and is reset on every start.
        /// </summary>
        private bool _monitorIssuedStop;
        /// <summary>
        /// In TimeProvider microseconds.
        /// </summary>
        private long _startTime;

        public DataRecorder(ISettingsStore settingsStore,
                            IDataRecorder<CoordinateData> coordinateDataRecorder,
                            IDisplayAreaProvider areaProvider,
                            IDataRecorder<Fixation> fixationDataRecorder,
                            IUserNameProvider userNameProvider,
                            TimeProvider timeProvider)
        {
            _screenRecorder = new NativeScreenshotScreenRecorder(new NativeScreenshotProvider(),
                                                                 settingsStore,
                                                                 areaProvider,
                                                                 timeProvider,
                                                                 settingsStore.GetValueOrDefault<int>(GazeViewerSettings.ScreenVideoFramerate));
            _soundRecorder = new SoundRecorder();
            _gazeDataRecorder = new GazeDataRecorder(coordinateDataRecorder, fixationDataRecorder);
            _timeProvider = timeProvider;
            // Captures the constructing thread's dispatcher, so the instance should be created on
            // the thread that is meant to receive RecordingStopped.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _recordingMonitor = RecordingMonitor.Instance;
            _userNameProvider = userNameProvider;
            _settingsStore = settingsStore;
            _displayAreaProvider = areaProvider;

            // For example, a setting of 30 minutes gives 60000 × 30 = 1,800,000 ms. A negative
            // result makes TimeMonitor.StartMonitoring throw.
            _recordingMonitor.MaximumRecordingLengthInMilliseconds = MillisecondsPerMinute * settingsStore.GetValueOrDefault<double>(GazeViewerSettings.MaximumRecordingLengthInMinutes);
            _recordingMonitor.MinimumFreeDiskSpaceInBytes = Utilities.MegabytesToBytes(MinimumRequiredDiskSpaceInMegabytes);
            _recordingMonitor.DiskName = settingsStore.GetValueOrDefault<string>(GazeViewerSettings.DiskUsed);
        }

        public event EventHandler RecordingStarted;

        public event EventHandler RecordingStopped;

        public string UserName { get; private set; }

        public bool IsRecording { get; private set; }

        public bool AudioEnabled { get; private set; }

        /// <summary>
        /// Gets the file path of the audio recording for the current recording.
        /// </summary>
        public string AudioFilePath
        {
            get
            {
                // Null until the first recording has started.
                if (this.CurrentRecordingId == null)
                {
                    return null;
                }

                return Utilities.GetAudioFilePath(this.CurrentRecordingId);
            }
        }

        /// <summary>
        /// The ID for the current recording.
        /// </summary>
        public string CurrentRecordingId { get; private set; }

        /// <summary>
        /// The time at which the last recording was started.
        /// </summary>
        public DateTime RecordingStartTime { get; private set; }

        /// <summary>
        /// The length of the recoding that just stoppd.
        /// </summary>
        public TimeSpan RecordingLength { get; private set; }

        /// <summary>
        /// The time interval of the last recording wrt. to the TimeProvider, or null if there is no recording.
        /// </summary>
        public TimeInterval RecordingInterval { get; private set; }

        /// <summary>
        /// Timestamps for each image in the image sequence for video.
        /// </summary>
        public IList<long> VideoTimestamps
        {
            get { return _screenRecorder.ImageSequenceTimestamps; }
        }

        /// <summary>
        /// Creates a heatmap for the recording that just stopped.
        /// </summary>
        public Heatmap CreateHeatmap(Size size)
        {
            var heatmap = new Heatmap(size, _settingsStore, _displayAreaProvider);
            var gazeData = _gazeDataRecorder.RecordedGazeData;

            // With no recorded data the heatmap is returned empty rather than failing.
            if (gazeData != null)
            {
                foreach (var data in gazeData)
                {
                    heatmap.AddData(data);
                }
            }

            return heatmap;
        }

        /// <summary>
        /// Creates a gaze plot for the recording that just stopped.
        /// </summary>
        public GazePlot CreateGazePlot(Size size)
        {
            // The fade delay comes from settings on every call, so changes apply to the next plot.
            var gazePlot = new GazePlot(size) { SecondsUntilGazePlotFade = this._settingsStore.GetValueOrDefault<int>(GazeViewerSettings.SecondsUntilFade) };
            var recordedFixations = _gazeDataRecorder.RecordedFixations;

            if (recordedFixations != null)
            {
                foreach (var coordinateData in recordedFixations)
                {
                    gazePlot.AddData(coordinateData);
                }
            }

            return gazePlot;
        }

        public void StartRecording(bool recordSound)
        {
            // The first recording has no interval and skips this check. Example: the last
            // recording ended at 5,000,000 µs and now is 5,600,000 µs; the gap of 600,000 is below
            // 1,000,000, so the call is only logged and ignored.
            if (this.RecordingInterval != null && this._timeProvider.ElapsedMicroseconds - this.RecordingInterval.End < MicrosecondsPerSecond)
            {
                Log.Info("Recordings must be started 1 second apart");
                return;
            }

            this.AudioEnabled = recordSound;
            this.UserName = this._userNameProvider.CurrentUserName;
            this.IsRecording = true;

            // Handlers run before the monitor and recorders start and before CurrentRecordingId is
            // replaced, so they still see the previous ID.
            this.OnRecordingStarted();

            this._monitorIssuedStop = false;
            // Removed again in StopRecording and Dispose so that handlers do not pile up across
            // sessions.
            this._recordingMonitor.MonitoringStopped += this.OnMonitorStop;
            this._recordingMonitor.StartMonitoring();

            var now = DateTime.Now;
            // This one ID names every sub-recorder's output, and AudioFilePath is derived from it.
            this.CurrentRecordingId = string.Format(CultureInfo.InvariantCulture, "{0:" + Utilities.RecordingIdFormat + "}", now);
            this._gazeDataRecorder.StartRecording(this.CurrentRecordingId);
            this._screenRecorder.StartRecording(this.CurrentRecordingId);

            if (recordSound)
            {
                this._soundRecorder.StartRecording(this.CurrentRecordingId);
            }

            // Taken after all sub-recorders have started, so their start-up time falls outside the
            // interval. End equals Start until the recording stops.
            this._startTime = this._timeProvider.ElapsedMicroseconds;
            this.RecordingInterval = new TimeInterval(this._startTime, this._startTime);
            // A second clock read, which can differ slightly from the value used for the ID.
            this.RecordingStartTime = DateTime.Now;

            StatisticsProxy.Instance.Record("recording.start", Level.TobiiUsage, this.CurrentRecordingId, this.AudioEnabled);

            Log.Info(string.Format(CultureInfo.InvariantCulture, "New recording started at {0} with ID {1}", this.RecordingStartTime, this.CurrentRecordingId));
        }

        public void StopRecording()
        {
            // A stop request is ignored when no screenshot was captured, unless the monitor caused
            // it.
            if (ScreenshotPropertiesList.Instance.IsEmpty && !this._monitorIssuedStop)
            {
                Log.Info("No recording has been made");
                return;
            }

            this.IsRecording = false;

            // Must equal the number of StopRecording calls below. Interlocked is used because the
            // callbacks may arrive on different threads.
            var stoppedCount = 3;
            Action stopRecordingAction = () =>
                                         {
                                             if (Interlocked.Decrement(ref stoppedCount) == 0)
                                             {
                                                 // The end is stamped when the last sub-recorder
                                                 // reports done, not when StopRecording was called.
                                                 this.RecordingInterval = new TimeInterval(this.RecordingInterval.Start, this._timeProvider.ElapsedMicroseconds);
                                                 this.RecordingLength = this.RecordingInterval.ToTimeSpan();
                                                 // Raised asynchronously on the dispatcher thread.
                                                 this._dispatcher.BeginInvoke(new Action(this.OnRecordingStopped));
                                                 StatisticsProxy.Instance.Record("recording.stop", Level.TobiiUsage, this.CurrentRecordingId, this.AudioEnabled, this.RecordingLength.TotalSeconds);
                                                 Log.Info(string.Format(CultureInfo.InvariantCulture, "Recording stopped. Length: {0} seconds", this.RecordingLength.TotalSeconds));
                                             }
                                         };

            // Called even when sound was not recorded, because its callback is still needed for
            // the count to reach zero.
            this._soundRecorder.StopRecording(stopRecordingAction);
            this._screenRecorder.StopRecording(stopRecordingAction);
            this._gazeDataRecorder.StopRecording(stopRecordingAction);

            // Unsubscribing first matters because StopMonitoring raises MonitoringStopped, which
            // would otherwise re-enter StopRecording through OnMonitorStop.
            this._recordingMonitor.MonitoringStopped -= this.OnMonitorStop;
            this._recordingMonitor.StopMonitoring();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            // The singleton monitor is only unsubscribed from, not disposed, because other code
            // shares it.
            if (disposing)
            {
                this._recordingMonitor.MonitoringStopped -= this.OnMonitorStop;
                this._soundRecorder.Dispose();
                this._screenRecorder.Dispose();
                this._gazeDataRecorder.Dispose();
            }

            this._disposed = true;
        }

        private void OnRecordingStopped()
        {
            var handler = this.RecordingStopped;

            if (handler != null)
            {
                handler.Invoke(this, new EventArgs());
            }
        }

        private void OnRecordingStarted()
        {
            var handler = this.RecordingStarted;

            if (handler != null)
            {
                // Passed through the plain EventHandler signature, so handlers must cast to read
                // AudioEnabled.
                var args = new RecorderEventArgs { AudioEnabled = this.AudioEnabled };
                handler(this, args);
            }
        }

        private void OnMonitorStop(object sender, EventArgs eventArgs)
        {
            // Set before stopping so that StopRecording's empty-capture check lets the stop
            // through.
            this._monitorIssuedStop = true;
            // Monitor events can come from a timer thread. Invoke with Send priority runs
            // StopRecording synchronously on the dispatcher thread.
            this._dispatcher.Invoke(DispatcherPriority.Send, new Action(this.StopRecording));
        }
    }
}
