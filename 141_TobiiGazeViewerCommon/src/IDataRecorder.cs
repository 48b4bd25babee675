namespace Tobii.GazeViewer.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// Collects data of one kind (gaze samples, fixations) between BeginRecording and
    /// EndRecording.
    /// </summary>
    public interface IDataRecorder<out T>
    {
        /// <summary>
        /// Forgets the data collected so far.
        /// </summary>
        void Reset();

        void BeginRecording();

        void EndRecording();

        IEnumerable<T> ObtainData();
    }
}
