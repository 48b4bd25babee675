namespace Tobii.GazeViewer.Common
{
    using System.Globalization;
    using System.Windows;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;

    /// <summary>
    /// One gaze (or mouse) sample: where on the display area it lies, in DIU and normalized to the
    /// area (0-1, (0,0) top left), when (TimeProvider microseconds) and whether it is valid.
    /// </summary>
    public class CoordinateData
    {
        public CoordinateData(long timestamp, bool isValid, DiuPoint displayAreaCoordinate, Point normalizedDisplayCoordinate)
        {
            Timestamp = timestamp;
            IsValid = isValid;
            DisplayAreaCoordinate = displayAreaCoordinate;
            NormalizedDisplayCoordinate = normalizedDisplayCoordinate;
        }

        public long Timestamp { get; protected set; }

        public bool IsValid { get; protected set; }

        public DiuPoint DisplayAreaCoordinate { get; private set; }

        public Point NormalizedDisplayCoordinate { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Timestamp={0}, IsValid={1}, DisplayArea={2}, Normalized={3}", Timestamp, IsValid, DisplayAreaCoordinate, NormalizedDisplayCoordinate);
        }
    }
}
