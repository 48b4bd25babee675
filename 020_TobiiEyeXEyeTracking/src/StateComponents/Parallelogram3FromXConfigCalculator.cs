/*
 * Builds the 3D display area of a monitor from its physical size, a tilt angle and two offsets.
 * CalculateDisplayArea places the monitor flat in the XY plane, with its bottom edge centered on
 * the origin. It then subtracts the external offset, rotates about the X axis, and adds the
 * internal offset. Each step returns a new three-corner parallelogram. A missing size throws,
 * while a missing angle or offset is skipped.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class Parallelogram3FromXConfigCalculator
    {
        /// <summary>
        /// These stay null only with the parameterless constructor until the setters are called.
        /// </summary>
        private Size? _physicalScreenSize = null;
        private double? _angleInRadians = null;
        private Vector3? _externalOffset = null;
        private Vector3? _internalOffset = null;

        public Parallelogram3FromXConfigCalculator()
        { }

        /// <summary>
        /// Size.Empty still counts as a set size, so GetPointsFromScreenSize does not throw for
        /// this constructor.
        /// </summary>
        public Parallelogram3FromXConfigCalculator(double angleInDegrees,
            Vector3 internalOffset,
            Vector3 externalOffset) : this(Size.Empty, angleInDegrees, internalOffset, externalOffset)
        { }

        public Parallelogram3FromXConfigCalculator(
            Size monitorSize,
            double angleInDegrees, 
            Vector3 internalOffset,
            Vector3 externalOffset)
        {
            SetPhysicalScreenSize(monitorSize);
            SetXAxisRotation(angleInDegrees);
            SetInternalEyeTrackerOffset(internalOffset);
            SetExternalEyeTrackerOffset(externalOffset);
        }

        public void SetPhysicalScreenSize(Size size)
        {
            _physicalScreenSize = size;
        }

        public void SetInternalEyeTrackerOffset(Vector3 offset)
        {
            _internalOffset = offset;
        }

        public void SetExternalEyeTrackerOffset(Vector3 offset)
        {
            _externalOffset = offset;
        }

        /// <summary>
        /// Converts degrees to radians. For example, 90 gives PI/2, about 1.5708.
        /// </summary>
        public void SetXAxisRotation(double angleInDegrees)
        {
            // let the tracker rotate before it is is mounted internally or externally mounted.
             _angleInRadians = (angleInDegrees / 180.0) * Math.PI;
        }

        public Parallelogram3 CalculateDisplayArea()
        {
            // The external offset is applied in the unrotated frame and the internal offset after
            // rotation, so reordering these steps changes the result.
            var parallelogram = GetPointsFromScreenSize();
            parallelogram = AddExternalOffset(parallelogram);
            parallelogram = Rotate(parallelogram);
            parallelogram = AddInternalOffset(parallelogram);
            return parallelogram;
        }

        /// <summary>
        /// X is kept while Y and Z turn by the angle. For example, point (0, 1, 0) at PI/2 becomes
        /// about (0, 0, 1).
        /// </summary>
        private static Vector3 RotatePointAroundXAxis(Vector3 point, double angle)
        {
            var newX = point.X;
            var newY = point.Y * MathHelper.Cos(angle) - point.Z * MathHelper.Sin(angle);
            var newZ = point.Y * MathHelper.Sin(angle) + point.Z * MathHelper.Cos(angle);
            // A NaN or infinite coordinate, for example from a NaN angle or offset, raises an
            // exception instead of yielding an unusable area.
            if (double.IsInfinity(newX) || double.IsNaN(newX) || double.IsInfinity(newY) ||
                double.IsNaN(newY) || double.IsInfinity(newZ) || double.IsNaN(newZ))
            {
                throw new InvalidOperationException("Could not perform rotation.");
            }
            return new Vector3(newX, newY, newZ);
        }

        private Parallelogram3 Rotate(Parallelogram3 config)
        {
            if (!_angleInRadians.HasValue)
            {
                return config;
            }

            return new Parallelogram3(RotatePointAroundXAxis(config.TopLeft, _angleInRadians.Value),
                RotatePointAroundXAxis(config.TopRight, _angleInRadians.Value),
                RotatePointAroundXAxis(config.BottomLeft, _angleInRadians.Value)
            );
        }

        private Parallelogram3 AddExternalOffset(Parallelogram3 config)
        {
            if (!_externalOffset.HasValue)
            {
                return config;
            }

            // The offset is subtracted from each corner, moving the monitor opposite to the offset
            // vector.
            return new Parallelogram3(config.TopLeft - _externalOffset.Value,
                config.TopRight - _externalOffset.Value, 
                config.BottomLeft - _externalOffset.Value);
        }

        private Parallelogram3 AddInternalOffset(Parallelogram3 config)
        {
            if (!_internalOffset.HasValue)
            {
                return config;
            }

            return new Parallelogram3(config.TopLeft + _internalOffset.Value,
                config.TopRight + _internalOffset.Value, 
                config.BottomLeft + _internalOffset.Value);
        }

        private Parallelogram3 GetPointsFromScreenSize()
        {
            if (!_physicalScreenSize.HasValue)
            {
                throw new InvalidOperationException("Cannot calculate X configuration without physical screen size parameter properly set.");
            }

            // For example, size 500 by 300 gives top-left (-250, 300, 0), top-right (250, 300, 0)
            // and bottom-left (-250, 0, 0).
            double halfHorizontalMeasure = _physicalScreenSize.Value.Width / 2d;


            // Take monitor's height as vertical measure and set lower left corner at origin. This way we only have to deal with monitor width and newly set ExternalOffset and InternalOffset
            // to get the display area.

            double verticalMeasure = _physicalScreenSize.Value.Height;
            var monitorCornerBottomLeft = new Vector3(-halfHorizontalMeasure, 0, 0);
            var monitorCornerTopLeft = new Vector3(-halfHorizontalMeasure, verticalMeasure, 0);
            var monitorCornerTopRight = new Vector3(halfHorizontalMeasure, verticalMeasure, 0);

            // Only three corners are passed, in top-left, top-right, bottom-left order, as in
            // every other construction in this class.
            return new Parallelogram3(monitorCornerTopLeft, monitorCornerTopRight, monitorCornerBottomLeft);
        }
    }
}
