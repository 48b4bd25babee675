/*
 * Turns head rotation into a gaze ray, intersects it with the z = 0 plane, and sorts the hit point
 * against a screen-sized rectangle centred on the origin into a grid direction. Each axis gets its
 * own scale interval for hysteresis: while the current direction is centred on that axis, the Max
 * scale is used, otherwise the Min scale. ComputeDirection returns two classifications of the same
 * hit point. The primary one uses the bounds for the current state, and the secondary one uses
 * bounds with each axis's choice flipped.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    internal sealed class RayCastDirectionAlgorithm : IDirectionAlgorithm
    {
        /// <summary>
        /// Each interval gives the scale applied to the screen size on that axis; which end is used
        /// depends on the current direction.
        /// </summary>
        private readonly Interval _scaleIntervalX;
        private readonly Interval _scaleIntervalY;

        public RayCastDirectionAlgorithm(Interval scaleIntervalX, Interval scaleIntervalY)
        {
            _scaleIntervalX = scaleIntervalX;
            _scaleIntervalY = scaleIntervalY;
        }

        public bool IsValidInput(HeadPositionData position, HeadRotationData rotation)
        {
            // Needs a valid position and all three rotation angles, because the ray uses every
            // component of both.
            return position != null && rotation != null && position.Validity == Validity.Valid &&
                   rotation.HeadRotationValidity.IsValidXyz;
        }

        public HeadDirectionResult ComputeDirection(HeadDirection currentHeadDirection,
            Vector3 headPosition, Vector3 headRotation, Size trackedScreenPhysicalSizeMm)
        {
            if (double.IsNaN(headRotation.X) || double.IsNaN(headRotation.Z) || double.IsNaN(headRotation.Y) ||
                double.IsNaN(headPosition.X) || double.IsNaN(headPosition.Z) || double.IsNaN(headPosition.Y))
            {
                return HeadDirectionResult.Invalid;
            }

            var directionVector = HeadRotationToDirectionVector(headRotation);

            // A direction with non-negative Z is rejected before the ray cast, which would
            // otherwise divide by Z (zero here) or use a ray heading the other way.
            if (directionVector.Z >= 0)
            {
                return new HeadDirectionResult(HeadDirection.Invalid);
            }

            // Example: a current direction of Left gives false for horizontal (Min scale) and true
            // for vertical, because Left projects to Center on that axis (Max scale).
            var useHorizontalMaxHysteresis = UseHorizontalMaxHysteresis(currentHeadDirection);
            var useVerticalMaxHysteresis = UseVerticalMaxHysteresis(currentHeadDirection);
            var trackedScreenCurrentPhysicalBounds =
                GetScaledXyBounds(trackedScreenPhysicalSizeMm,
                    ComputeHysteresisScale(useHorizontalMaxHysteresis, useVerticalMaxHysteresis));
            // Flipped choice: with an X interval of Min 0.8 and Max 1.2, a 500 mm width and a
            // current direction of Center, the current bounds span x ±300 and these enter bounds
            // span ±200.
            var trackedScreenEnterPhysicalBounds =
                GetScaledXyBounds(trackedScreenPhysicalSizeMm,
                    ComputeHysteresisScale(!useHorizontalMaxHysteresis, !useVerticalMaxHysteresis));
            var intersection = RayCastXyPlane(directionVector, headPosition);

            // Primary is the direction under the hysteresis bounds for the current state;
            // secondary reports the same point against the opposite bounds.
            var newDirectionMainAxis =
                ComputeDirectionFromIntersection(intersection, trackedScreenCurrentPhysicalBounds);
            var newDirectionOtherAxes = ComputeDirectionFromIntersection(intersection,
                trackedScreenEnterPhysicalBounds);
            return new HeadDirectionResult(newDirectionMainAxis, newDirectionOtherAxes);
        }

        /// <summary>
        /// X carries the horizontal scale and Y the vertical scale, matching the axes used by
        /// GetScaledXyBounds.
        /// </summary>
        private Vector2 ComputeHysteresisScale(bool useHorizontalMaxHysteresis, bool useVerticalMaxHysteresis)
        {
            return new Vector2(ComputeHorizontalHysteresisScale(useHorizontalMaxHysteresis),
                ComputeVerticalHysteresisScale(useVerticalMaxHysteresis));
        }

        /// <summary>
        /// True for Top, Center and Bottom, the directions whose horizontal projection is Center.
        /// </summary>
        private bool UseHorizontalMaxHysteresis(HeadDirection currentHeadDirection)
        {
            return currentHeadDirection.ToHorizontalDirection() == HeadDirection.Center;
        }

        /// <summary>
        /// True for Left, Center and Right, the directions whose vertical projection is Center.
        /// </summary>
        private bool UseVerticalMaxHysteresis(HeadDirection currentHeadDirection)
        {
            return currentHeadDirection.ToVerticalDirection() == HeadDirection.Center;
        }

        private double ComputeHorizontalHysteresisScale(bool useHorizontalMaxHysteresis)
        {
            return useHorizontalMaxHysteresis ? _scaleIntervalX.Max : _scaleIntervalX.Min;
        }

        private double ComputeVerticalHysteresisScale(bool useVerticalMaxHysteresis)
        {
            return useVerticalMaxHysteresis ? _scaleIntervalY.Max : _scaleIntervalY.Min;
        }

        /// <summary>
        /// Ray-Plane intersection (assumes the plane normal is the Z axis)
        /// </summary>
        public static HeadDirection ComputeDirectionFromRayPlaneIntersection(Vector3 headPosition,
            Vector3 directionVector, BoundingRect trackedScreenPhysicalBounds)
        {
            // Same rejection and classification as ComputeDirection, but it uses caller-supplied
            // bounds and applies no hysteresis.
            if (directionVector.Z >= 0)
            {
                return HeadDirection.Invalid;
            }

            var intersection = RayCastXyPlane(directionVector, headPosition);

            return ComputeDirectionFromIntersection(intersection, trackedScreenPhysicalBounds);
        }

        /// <summary>
        /// Computes a direction vector, where the main axis is the Z direction.
        /// </summary>
        public static Vector3 HeadRotationToDirectionVector(Vector3 headRotation)
        {
            // Pitch about X and roll about Z use negated angles, while yaw about Y uses the angle
            // as given.
            var pitchSinValue = System.Math.Sin(-headRotation.X);
            var pitchCosValue = System.Math.Cos(-headRotation.X);
            Matrix pitchMatrix = Matrix.Identity;
            pitchMatrix.M22 = pitchCosValue;
            pitchMatrix.M23 = -pitchSinValue;
            pitchMatrix.M32 = pitchSinValue;
            pitchMatrix.M33 = pitchCosValue;
            var yawSinValue = System.Math.Sin(headRotation.Y);
            var yawCosValue = System.Math.Cos(headRotation.Y);
            Matrix yawMatrix = Matrix.Identity;
            yawMatrix.M11 = yawCosValue;
            yawMatrix.M13 = yawSinValue;
            yawMatrix.M31 = -yawSinValue;
            yawMatrix.M33 = yawCosValue;
            var rollSinValue = System.Math.Sin(-headRotation.Z);
            var rollCosValue = System.Math.Cos(-headRotation.Z);
            Matrix rollMatrix = Matrix.Identity;
            rollMatrix.M11 = rollCosValue;
            rollMatrix.M12 = -rollSinValue;
            rollMatrix.M21 = rollSinValue;
            rollMatrix.M22 = rollCosValue;

            Matrix finalPoseMatrix = Matrix.Identity;
            // The rotations are combined as yaw times pitch, then times roll; matrix products do
            // not commute, so reordering them changes the resulting vector.
            Matrix.Multiply(ref yawMatrix, ref pitchMatrix, out finalPoseMatrix);
            Matrix.Multiply(ref finalPoseMatrix, ref rollMatrix, out finalPoseMatrix);

            Vector3 directionVector;
            var desiredGazeDirection = Vector3.UnitZ;
            // Example: zero rotation leaves the identity, so unit Z comes out as (0,0,1), and the
            // flip below makes it (0,0,-1), which passes the Z < 0 check.
            Vector3.TransformRhs(ref desiredGazeDirection, ref finalPoseMatrix, out directionVector);

            // Coordinate system change from right handed to left handed.
            directionVector.X = -directionVector.X;
            // Negating both X and Z flips handedness and makes a forward-facing head point toward
            // decreasing Z.
            directionVector.Z = -directionVector.Z;

            return directionVector;
        }

        /// <summary>
        /// Computes the XY ray intersection with the XY (Z = 0) plane.
        /// </summary>
        public static Vector2 RayCastXyPlane(Vector3 directionVector, Vector3 headPosition)
        {
            var p0 = directionVector;
            var l0 = headPosition;
            var n = Vector3.UnitZ;
            // d = -headPosition.Z / direction.Z. Example: a head at (0,0,600) with direction
            // (0.1,0,-1) gives d = 600 and a hit at x = 60, y = 0.
            var d = -(Vector3.Dot(l0, n) + 0) / Vector3.Dot(p0, n); // Plane: z = 0
            var intersection = l0 + Vector3.Multiply(p0, d);
            return new Vector2(intersection.X, intersection.Y);
        }


        /// <summary>
        /// Returns the XY bounds around the screen's center point, scaled by the provided scale.
        /// Note that the y axis is pointing up.
        /// </summary>
        public static BoundingRect GetScaledXyBounds(Size trackedDisplayPhysicalDimensions, Vector2 scale)
        {
            // Each minimum is minus half the scaled size and each maximum adds the full scaled
            // size, so the rectangle is symmetric. Example: a width of 500 with scale 1.2 gives x
            // from -300 to 300.
            var minX = scale.X * trackedDisplayPhysicalDimensions.Width * -0.5;
            var minY = scale.Y * trackedDisplayPhysicalDimensions.Height * -0.5;

            var maxX = minX + scale.X * trackedDisplayPhysicalDimensions.Width;
            var maxY = minY + scale.Y * trackedDisplayPhysicalDimensions.Height;
            return new BoundingRect(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Given a ray-plane XY intersection, computes the head direction.
        /// Note that the y axis is pointing up here.
        /// </summary>
        private static HeadDirection ComputeDirectionFromIntersection(Vector2 intersection,
            BoundingRect trackedScreenPhysicalBounds)
        {
            // The comparisons are strict, so a point exactly on an edge counts as inside. X is
            // tested first and Y refines it, e.g. left and below gives BottomLeft.
            if (intersection.X < trackedScreenPhysicalBounds.Min.X)
            {
                if (intersection.Y < trackedScreenPhysicalBounds.Min.Y)
                {
                    return HeadDirection.BottomLeft;
                }

                return intersection.Y > trackedScreenPhysicalBounds.Max.Y
                    ? HeadDirection.TopLeft
                    : HeadDirection.Left;
            }

            if (intersection.X > trackedScreenPhysicalBounds.Max.X)
            {
                if (intersection.Y < trackedScreenPhysicalBounds.Min.Y)
                {
                    return HeadDirection.BottomRight;
                }

                return intersection.Y > trackedScreenPhysicalBounds.Max.Y
                    ? HeadDirection.TopRight
                    : HeadDirection.Right;
            }

            // The middle column: only Y decides between Bottom, Top and Center.
            return intersection.Y < trackedScreenPhysicalBounds.Min.Y ? HeadDirection.Bottom :
                intersection.Y > trackedScreenPhysicalBounds.Max.Y ? HeadDirection.Top : HeadDirection.Center;
        }
    }
}
