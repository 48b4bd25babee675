namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;
    using System.Collections.Generic;

    using Tobii.GazeViewer.Common;

    /// <summary>
    /// An implementation of the <see cref="IDataRecorder{T}"/> providing common functionallity for both QUAVARIA fixation
    /// recorder and gaze data recorder.
    /// </summary>
    /// <typeparam name="T">
    /// The data type.
    /// </typeparam>
    public abstract class TecDataRecorderBase<T> : IDataRecorder<T>
    {
        /// <summary>
        /// The gaze data provider.
        /// </summary>
        private readonly IGazeDataProvider _gazeDataProvider;

        /// <summary>
        /// The coordinates.
        /// </summary>
        private readonly List<GazeData> _coordinates;

        /// <summary>
        /// Initializes a new instance of the <see cref="TecDataRecorderBase{T}"/> class.
        /// </summary>
        /// <param name="gazeDataProvider">
        /// The underlying GazeDataProvider implementation.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// GazeDataProvider is null.
        /// </exception>
        protected TecDataRecorderBase(IGazeDataProvider gazeDataProvider)
        {
            if (gazeDataProvider == null)
            {
                throw new ArgumentNullException("gazeDataProvider");
            }

            this._gazeDataProvider = gazeDataProvider;

            // Grows without bound while recording; only Reset empties it.
            this._coordinates = new List<GazeData>();
        }

        /// <summary>
        /// Gets the collected GazeData.
        /// </summary>
        protected IEnumerable<GazeData> Data
        {
            get { return this._coordinates; }
        }

        /// <summary>
        /// Reset the current data collected.
        /// </summary>
        public void Reset()
        {
            this._coordinates.Clear();
        }

        /// <summary>
        /// Obtain the currently collected data. 
        /// </summary>
        /// <returns>A collection of T.</returns>
        public abstract IEnumerable<T> ObtainData();

        /// <summary>
        /// Start recording data.
        /// </summary>
        public void BeginRecording()
        {
            // Calling BeginRecording twice subscribes twice, so each sample would be stored twice.
            this._gazeDataProvider.GazeDataChanged += this.GazeDataChangedHandler;
        }

        /// <summary>
        /// Stop recording data.
        /// </summary>
        public void EndRecording()
        {
            this._gazeDataProvider.GazeDataChanged -= this.GazeDataChangedHandler;
        }

        /// <summary>
        /// The gaze data changed handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void GazeDataChangedHandler(object sender, GazeDataChangedEventArgs e)
        {
            // Runs on the dispatcher thread, because the provider raises its event there.
            this._coordinates.Add(e.NewGazeData);
        }
    }
}
