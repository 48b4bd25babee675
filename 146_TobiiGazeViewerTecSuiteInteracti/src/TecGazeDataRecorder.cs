namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System.Collections.Generic;
    using System.Linq;

    using Tobii.GazeViewer.Common;

    /// <summary>
    /// The TecGazeDataRecorder.
    /// </summary>
    public class TecGazeDataRecorder : TecDataRecorderBase<CoordinateData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TecGazeDataRecorder"/> class.
        /// </summary>
        /// <param name="gazeDataProvider">
        /// The gaze data provider.
        /// </param>
        public TecGazeDataRecorder(IGazeDataProvider gazeDataProvider)
            : base(gazeDataProvider)
        {
        }

        /// <summary>
        /// The obtain data.
        /// </summary>
        /// <returns>
        /// The list of CoordinateData.
        /// </returns>
        public override IEnumerable<CoordinateData> ObtainData()
        {
            // Drops invalid samples lazily, so the result reflects the list as it stands when it
            // is enumerated.
            return this.Data.Where(gazeData => gazeData.IsValid);
        }
    }
}
