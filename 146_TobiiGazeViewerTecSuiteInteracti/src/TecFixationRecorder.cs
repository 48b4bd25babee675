namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System.Collections.Generic;

    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;

    /// <summary>
    /// The TecFixationRecorder.
    /// </summary>
    public class TecFixationRecorder : TecDataRecorderBase<Fixation>
    {
        /// <summary>
        /// The DisplayPlaneProvider.
        /// </summary>
        private readonly IDisplayPlaneProvider _displayPlaneProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TecFixationRecorder"/> class.
        /// </summary>
        /// <param name="gazeDataProvider">
        /// The gaze data provider.
        /// </param>
        /// <param name="displayPlaneProvider">
        /// The DisplayPlaneProvider.
        /// </param>
        public TecFixationRecorder(
            IGazeDataProvider gazeDataProvider,
            IDisplayPlaneProvider displayPlaneProvider)
            : base(gazeDataProvider)
        {
            // The plane provider is kept for the fixation filter, which is chosen each time data
            // is obtained.
            this._displayPlaneProvider = displayPlaneProvider;
        }

        /// <summary>
        /// Obtain data.
        /// </summary>
        /// <returns>
        /// A collection of T.
        /// </returns>
        public override IEnumerable<Fixation> ObtainData()
        {
            // Recorded data includes invalid samples; the filter that GetFixationFilter returns
            // receives them all.
            return
                FixationFilters.FixationFilterProvider.GetFixationFilter(this._displayPlaneProvider).GetFixationList(
                    this.Data);
        }
    }
}
