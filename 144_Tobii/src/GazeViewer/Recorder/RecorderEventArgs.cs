/*
 * Carries whether sound is being recorded to RecordingStarted handlers.
 */
using System;

namespace Tobii.GazeViewer.Recorder
{
    public class RecorderEventArgs : EventArgs
    {
        public bool AudioEnabled { get; set; }
    }
}
