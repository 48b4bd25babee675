namespace Tobii.GazeViewer.Recorder
{
    using System.Collections.Generic;
    using Tobii.GazeViewer.Common;

    /// <summary>
    /// Records the screen as a sequence of images while a recording runs.
    /// </summary>
    public interface IScreenRecorder : IRecorder
    {
        /// <summary>
        /// The TimeProvider time of each image of the last recording, in order.
        /// </summary>
        IList<long> ImageSequenceTimestamps { get; }
    }
}
