namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System.Windows;

    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;

    /// <summary>
    /// A data class containing all information about on a single valid gaze coordinate collected from tec.
    /// </summary>
    public class GazeData : CoordinateData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GazeData"/> class. 
        /// </summary>
        /// <param name="areaProjectedCoordinate">
        /// The Area Projected (in device units) Coordinate of the GazeData.
        /// </param>
        /// <param name="planeProjectedCoordinate">
        /// The Plane Projected coordinate of the GazeData.
        /// </param>
        /// <param name="normalizedCoordinate">
        /// The Normalized coordinate of the GazeData.
        /// </param>
        /// <param name="distance">
        /// The distance of the GazeData.
        /// </param>
        /// <param name="timestamp">
        /// The timestamp of the GazeData.
        /// </param>
        /// <param name="isValid">
        /// The valid of the GazeData.
        /// </param>
        public GazeData(
            DiuPoint areaProjectedCoordinate, 
            Point planeProjectedCoordinate, 
            Point normalizedCoordinate, 
            double distance, 
            long timestamp, 
            bool isValid)
            : base(timestamp, isValid, areaProjectedCoordinate, normalizedCoordinate)
        {
            // Timestamp and IsValid are passed to the base constructor and assigned again here, so
            // both paths must be kept consistent if either changes.
            this.DisplayPlaneCoordinate = planeProjectedCoordinate;
            this.Distance = distance;
            this.Timestamp = timestamp;
            // For invalid samples the provider passes NaN coordinates and NaN distance together
            // with false.
            this.IsValid = isValid;
        }

        /// <summary>
        /// Gets or sets the DisplayPlaneCoordinate of the GazeData.
        /// </summary>
        /// <remarks>
        /// The Display Plane coordinate provides the most precise information about the estimated location on the display
        /// that the user is looking at and use the most physically accurate coordinates for the plane.
        /// Ideally, this coordinate will be defined in millimeters.
        /// </remarks>
        /// <example>
        /// If the Display Plane is the plane of the physical display, 
        /// the Display Plane Coordinate is the distance from the upper-left hand corner of the display plane.
        /// </example>
        public Point DisplayPlaneCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the distance of the GazeData.
        /// </summary>
        public double Distance { get; set; }
    }
}
