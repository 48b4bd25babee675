using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze
{
    public class FilteredCombinedAdvancedGazeData
    {
        public Vector2 GazePointOnDisplayNormalized { get; private set; }
        public Validity Validity { get; private set; }
        public Timestamp Timestamp { get; private set; }

        public FilteredCombinedAdvancedGazeData(Vector2 gazePointOnDisplayNormalized, Validity validity, Timestamp timestamp)
        {
            GazePointOnDisplayNormalized = gazePointOnDisplayNormalized;
            Validity = validity;
            Timestamp = timestamp;
        }

        /// <summary>
        /// Converts the gaze POP to display rectangle space where each coordinate is in pixels relative to the upper-left corner of the display rectangle.
        /// </summary>
        /// <param name="deviceBounds">The rectangle of the display bounds for which to convert the gaze COP to.</param>
        /// <returns>Coordinate in pixels relative to the upper-left corner of the display rectangle.</returns>
        public Vector2 ToScreenSpace(Rectangle deviceBounds)
        {
            var calculatedValue = GazePointOnDisplayNormalized;
            calculatedValue.X *= deviceBounds.Width;
            calculatedValue.Y *= deviceBounds.Height;
            calculatedValue.X += deviceBounds.X;
            calculatedValue.Y += deviceBounds.Y;

            return calculatedValue;
        }
    }
}
