namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;

    /// <summary>
    /// Event arguments for <see cref="GazeDataProvider.GazeDataChanged"/>.
    /// </summary>
    public class GazeDataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GazeDataChangedEventArgs"/> class.
        /// </summary>
        /// <param name="newGazeData">
        /// The new valid gaze data.
        /// </param>
        public GazeDataChangedEventArgs(GazeData newGazeData)
        {
            // Despite the parameter name, invalid samples are passed through as well.
            this.NewGazeData = newGazeData;
        }

        /// <summary>
        /// Gets the new valid gaze data.
        /// </summary>
        public GazeData NewGazeData { get; private set; }
    }
}
