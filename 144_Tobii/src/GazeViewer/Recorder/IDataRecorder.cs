namespace Tobii.GazeViewer.Recorder
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using Tobii.GazeViewer.Common.EyeTracking.GazePlots;
    using Tobii.GazeViewer.Common.EyeTracking.Heatmaps;
    using Tobii.GazeViewer.Common.Time;

    /// <summary>
    /// Records everything about a recording, including audio, video, eye movements, etc.
    /// </summary>
    public interface IDataRecorder : IDisposable
    {
        /// <summary>
        /// Raised when a recording is started.
        /// </summary>
        event EventHandler RecordingStarted;

        /// <summary>
        /// Raised when a recording has stopped.
        /// </summary>
        event EventHandler RecordingStopped;

        /// <summary>
        /// Gets the user name for the current user.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Gets the time the recording was last started.
        /// </summary>
        DateTime RecordingStartTime { get; }

        /// <summary>
        /// The length of the recoding that just stoppd.
        /// </summary>
        TimeSpan RecordingLength { get; }

        /// <summary>
        /// Start and end in TimeProvider microseconds; null before the first recording, and End
        /// equals Start until a stop completes.
        /// </summary>
        TimeInterval RecordingInterval { get; }

        /// <summary>
        /// Gets whether a recording is currently in progress.
        /// </summary>
        bool IsRecording { get; }

        /// <summary>
        /// Gets whether audio was recorded in the recording that just stopped.
        /// </summary>
        bool AudioEnabled { get; }

        /// <summary>
        /// Gets the file path of the audio recording for the current recording.
        /// </summary>
        string AudioFilePath { get; }

        /// <summary>
        /// The ID for the current recording.
        /// </summary>
        string CurrentRecordingId { get; }

        /// <summary>
        /// Timestamps for each image in the image sequence for video.
        /// </summary>
        IList<long> VideoTimestamps { get; }

        /// <summary>
        /// Creates a heatmap for the recording that just stopped.
        /// </summary>
        Heatmap CreateHeatmap(Size size);

        /// <summary>
        /// Creates a gaze plot for the recording that just stopped.
        /// </summary>
        GazePlot CreateGazePlot(Size size);

        /// <summary>
        /// Start recording.
        /// </summary>
        /// <param name="recordSound">
        /// if true, recorded mic input while recording. 
        /// </param>
        void StartRecording(bool recordSound);

        /// <summary>
        /// Stop recording. 
        /// </summary>
        void StopRecording();
    }
}
