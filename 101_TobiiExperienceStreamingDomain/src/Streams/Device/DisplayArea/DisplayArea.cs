using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea
{
    /// <summary>
    /// The display's plane in the tracker's coordinates, in millimetres, given by three corners.
    /// </summary>
    public class DisplayArea
    {
        public DisplayArea(Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft)
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomLeft = bottomLeft;
        }

        public Vector3 TopLeft { get; }
        public Vector3 TopRight { get; }
        public Vector3 BottomLeft { get; }

        /// <summary>
        /// Width (top edge) and height (left edge) of the panel.
        /// </summary>
        public Vector2 PhysicalSizeMillimeters => new Vector2((TopRight - TopLeft).Length(), (TopLeft - BottomLeft).Length());

        public override string ToString() => $"DisplayArea{{TopLeft: {TopLeft}, TopRight: {TopRight}, BottomLeft: {BottomLeft}}}";
    }

    /// <summary>
    /// How a display stands relative to the tracker: its tilt and the offsets that
    /// DisplayAreaUtils composes a display area from.
    /// </summary>
    public class DisplayAreaGeometry
    {
        public DisplayAreaGeometry(double angleDegrees, Vector3 externalOffsetMillimeters, Vector3 internalOffsetMillimeters)
        {
            AngleDegrees = angleDegrees;
            ExternalOffsetMillimeters = externalOffsetMillimeters;
            InternalOffsetMillimeters = internalOffsetMillimeters;
        }

        public double AngleDegrees { get; }
        public Vector3 ExternalOffsetMillimeters { get; }
        public Vector3 InternalOffsetMillimeters { get; }
    }
}
