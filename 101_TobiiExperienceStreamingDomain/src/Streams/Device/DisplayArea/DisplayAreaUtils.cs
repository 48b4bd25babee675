/*
 * Converts between a display's three-corner area and a description made of physical size plus a
 * geometry of tilt angle and two offsets. ComposeDisplayArea builds the area. DecomposeDisplayArea
 * undoes the same steps against a device geometry to get the difference from it. ScaleDisplayArea
 * chains the two to resize a display while keeping its vertical midpoint. Only the top-left,
 * top-right and bottom-left corners are carried, and each transform applies the same operation to
 * all three.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using VCamInterfaceWrapper;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea
{
    #region ClassDeclaration
    public class DisplayAreaUtils
    #endregion
    {
        #region Constants
        private const double DegToRad = Math.PI / 180.0;
        private const double RadToDeg = 180.0 / Math.PI;
        public const double AspectRatioEpsilon = 0.1;
        public const double VideoModeAspectRatioEpsilon = 0.01;
        #endregion
        #region Public Methods

        /// <summary>
        /// Example: size (500, 300) with angle 0, external offset (0, -20, 0) and a zero internal
        /// offset gives BottomLeft (-250, 20, 0) and TopLeft (-250, 320, 0).
        /// </summary>
        public static DisplayArea ComposeDisplayArea(DisplayAreaGeometry deviceOrCustomGeometry, in Vector2 physicalDisplaySizeMillimeters)
        {
            // Initialize display area so that it is symmetrical around z-axis.
            DisplayArea displayArea = FromPhysicalDisplaySize(physicalDisplaySizeMillimeters);

            // Move display so that the device is at origo.
            displayArea = Translate(displayArea, -deviceOrCustomGeometry.ExternalOffsetMillimeters);

            // Angle the x-axis
            displayArea = Rotate(displayArea, deviceOrCustomGeometry.AngleDegrees * DegToRad);

            return Translate(displayArea, deviceOrCustomGeometry.InternalOffsetMillimeters);
        }
        
        /// <summary>
        /// Undoes ComposeDisplayArea in reverse order, using the measured angle but the device's
        /// offsets, and returns the difference from deviceGeometry. An area composed from
        /// deviceGeometry itself brings BottomLeft back to (-width/2, 0, 0), which gives about zero
        /// angle and a zero external offset; the internal offset returned is always zero.
        /// </summary>
        public static DisplayAreaGeometry DecomposeDisplayArea(DisplayArea area, DisplayAreaGeometry deviceGeometry, out Vector2 physicalDisplaySizeMillimeters)
        {
            // Tilt is taken from the left edge against +Y. AngleBetween gives no sign, so the
            // sign is taken from the z component of the edge, matching the rotation direction.
            var angle = Vector3.AngleBetween(area.TopLeft - area.BottomLeft, Vector3.UnitY);
            if ((area.TopLeft - area.BottomLeft).Z < 0) angle = -angle;
            var reverseArea = Translate(area, -deviceGeometry.InternalOffsetMillimeters);
            reverseArea = Rotate(reverseArea, -angle);
            reverseArea = Translate(reverseArea, deviceGeometry.ExternalOffsetMillimeters);

            physicalDisplaySizeMillimeters = area.PhysicalSizeMillimeters;
            return new DisplayAreaGeometry(
                RadToDeg * angle - deviceGeometry.AngleDegrees,
                new Vector3(-0.5 * physicalDisplaySizeMillimeters.X, 0, 0) - reverseArea.BottomLeft,
                Vector3.Zero);
        }

        public static DisplayArea ScaleDisplayArea(DisplayArea area, DisplayAreaGeometry deviceGeometry, Vector2 scale)
        {
            var geometry = DecomposeDisplayArea(area, deviceGeometry, out var physicalDisplaySizeMillimeters);

            var physicalDisplaySizeMillimetersScaled = physicalDisplaySizeMillimeters * scale;
            // Composition subtracts the external offset, so adding half the height growth lowers
            // the bottom edge and keeps the vertical midpoint before rotation. For example, height
            // 300 scaled to 360 moves the bottom from 0 to -30 and the top to 330, with the
            // midpoint at 150 both times.
            var newExternalOffsetVerticalAdjustment = 0.5 * (physicalDisplaySizeMillimetersScaled.Y - physicalDisplaySizeMillimeters.Y);

            // The difference found by decomposition is added back onto the device geometry.
            var newGeometry = new DisplayAreaGeometry(
                deviceGeometry.AngleDegrees + geometry.AngleDegrees,
                deviceGeometry.ExternalOffsetMillimeters + geometry.ExternalOffsetMillimeters + new Vector3(0, newExternalOffsetVerticalAdjustment, 0),
                deviceGeometry.InternalOffsetMillimeters + geometry.InternalOffsetMillimeters);
            return ComposeDisplayArea(newGeometry, physicalDisplaySizeMillimetersScaled);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds an unrotated rectangle in the z = 0 plane with its bottom edge centred on x = 0.
        /// Size (500, 300) gives TopLeft (-250, 300, 0), TopRight (250, 300, 0) and BottomLeft
        /// (-250, 0, 0).
        /// </summary>
        private static DisplayArea FromPhysicalDisplaySize(Vector2 physicalDisplaySizeMillimeters)
        {
            double diffWidthHalf = physicalDisplaySizeMillimeters.X * 0.5;

            return new DisplayArea(
                new Vector3(-diffWidthHalf, physicalDisplaySizeMillimeters.Y, 0.0),  // TopLeft
                new Vector3(diffWidthHalf, physicalDisplaySizeMillimeters.Y, 0.0),   // TopRight
                new Vector3(-diffWidthHalf, 0.0, 0.0));                              // BottomLeft
        }

        private static DisplayArea Translate(DisplayArea area, in Vector3 offset)
        {
            return new DisplayArea(
                area.TopLeft + offset,
                area.TopRight + offset,
                area.BottomLeft + offset);
        }

        /// <summary>
        /// Positive radians turn +Y toward +Z, so (0, 1, 0) at 90 degrees becomes (0, 0, 1); x is
        /// unchanged.
        /// </summary>
        private static Vector3 RotatePointAroundXAxis(in Vector3 point, double radians)
        {
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);

            return new Vector3(
                point.X,
                point.Y * cos - point.Z * sin,
                point.Y * sin + point.Z * cos);
        }

        private static DisplayArea Rotate(DisplayArea area, double radians)
        {
            return new DisplayArea(
                RotatePointAroundXAxis(area.TopLeft, radians),
                RotatePointAroundXAxis(area.TopRight, radians),
                RotatePointAroundXAxis(area.BottomLeft, radians));
        }

        #endregion
    }
}
