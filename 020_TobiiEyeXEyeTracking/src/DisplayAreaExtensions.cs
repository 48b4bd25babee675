using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Conversions between the engine's display area forms: the parallelogram, the stream
    /// engine's display area and the streaming domain's display area and geometry.
    /// </summary>
    public static class DisplayAreaExtensions
    {
        /// <summary>
        /// Corners closer than this, in millimetres on each axis, count as the same corner.
        /// </summary>
        private const double CornerToleranceMm = 0.1;

        public static DisplayArea ToDisplayArea(this Parallelogram3 value)
        {
            return new DisplayArea(value.TopLeft, value.TopRight, value.BottomLeft);
        }

        public static Parallelogram3 ToParallelogram3(this tobii_display_area_t value)
        {
            return new Parallelogram3(value.top_left_mm_xyz.ToVector3(), value.top_right_mm_xyz.ToVector3(), value.bottom_left_mm_xyz.ToVector3());
        }

        public static tobii_display_area_t ToStreamEngineDisplayArea(this Parallelogram3 value)
        {
            return new tobii_display_area_t
            {
                top_left_mm_xyz = value.TopLeft.ToStreamEngineVector3(),
                top_right_mm_xyz = value.TopRight.ToStreamEngineVector3(),
                bottom_left_mm_xyz = value.BottomLeft.ToStreamEngineVector3()
            };
        }

        public static TobiiVector3 ToStreamEngineVector3(this Vector3 value)
        {
            return new TobiiVector3 { x = (float)value.X, y = (float)value.Y, z = (float)value.Z };
        }

        public static DisplayAreaGeometry ToDisplayAreaGeometry(this EyetrackerMountingGeometry value)
        {
            return new DisplayAreaGeometry(value.AngleDegrees, value.ExternalOffsetMm, value.InternalOffsetMm);
        }

        public static DisplayAreaGeometry Decompose(this DisplayArea value, DisplayAreaGeometry deviceGeometry, out Vector2 physicalDisplaySizeMillimeters)
        {
            return DisplayAreaUtils.DecomposeDisplayArea(value, deviceGeometry, out physicalDisplaySizeMillimeters);
        }

        /// <summary>
        /// Width over height of the panel.
        /// </summary>
        public static double AspectRatio(this DisplayArea value)
        {
            var size = value.PhysicalSizeMillimeters;
            return size.X / size.Y;
        }

        public static bool AlmostEquals(this DisplayArea value, DisplayArea other)
        {
            return value.TopLeft.Equals(other.TopLeft, CornerToleranceMm)
                   && value.TopRight.Equals(other.TopRight, CornerToleranceMm)
                   && value.BottomLeft.Equals(other.BottomLeft, CornerToleranceMm);
        }
    }
}
