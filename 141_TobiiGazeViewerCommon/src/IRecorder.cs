namespace Tobii.GazeViewer.Common
{
    using System;

    /// <summary>
    /// Records one part of a recording (gaze, screen, sound) under the recording's id.
    /// </summary>
    public interface IRecorder : IDisposable
    {
        void StartRecording(string recordingId);

        /// <summary>
        /// Stops; <paramref name="stoppedCallback"/> is called once the recorded data is complete.
        /// </summary>
        void StopRecording(Action stoppedCallback);
    }
}
