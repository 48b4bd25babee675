/*
 * Turns head position and rotation into a coarse HeadDirection by casting a ray from the head onto
 * the z = 0 plane. The hit point is classified against a rectangle centered on the origin and
 * sized from the tracked screen's physical millimeters. ComputeDirection first builds the
 * direction vector and rejects rays whose Z is not negative. It then sizes two rectangles: per
 * axis, the first takes the interval's Max when the current direction is centered on that axis and
 * Min otherwise, and the second takes the opposite choice. Both rectangles classify the same hit
 * point, and the public static helpers can also be used on their own.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction {
	public sealed class RayCastDirectionAlgorithm : IDirectionAlgorithm {
		/// <summary>
		/// Width scale factors: Max is used while the current direction is horizontally centered,
		/// Min otherwise.
		/// </summary>
		private readonly Interval _scaleIntervalX;

		/// <summary>
		/// Height scale factors, chosen the same way from the vertical part of the current
		/// direction.
		/// </summary>
		private readonly Interval _scaleIntervalY;

		public RayCastDirectionAlgorithm(Interval scaleIntervalX, Interval scaleIntervalY) {
			_scaleIntervalX = scaleIntervalX;
			_scaleIntervalY = scaleIntervalY;
		}

		/// <summary>
		/// Accepts a sample only when it has a head position and a rotation that is valid on all
		/// three axes, because the ray needs both an origin and a full orientation.
		/// </summary>
		public bool IsValidInput(AggregatedHeadPosition position, AggregatedHeadRotation rotation) {
			if (position.HasHeadPosition) {
				return rotation.HeadRotationValidity.IsValidXyz;
			}

			return false;
		}

		public HeadDirectionResult ComputeDirection(
			HeadDirection currentHeadDirection,
			Vector3 headPosition,
			Vector3 headRotation,
			Size trackedScreenPhysicalSizeMm) {
			Vector3 directionVector = HeadRotationToDirectionVector(headRotation);
			// Only rays with negative Z are cast; this check also keeps the divisor in
			// RayCastXyPlane non-zero.
			if (directionVector.Z >= 0) {
				return new HeadDirectionResult(HeadDirection.Invalid);
			}

			bool useHorizontalMaxHysteresis = UseHorizontalMaxHysteresis(currentHeadDirection);
			bool useVerticalMaxHysteresis = UseVerticalMaxHysteresis(currentHeadDirection);

			// notScale flips both choices, so a horizontally centered head gets Max width in the
			// first rectangle and Min width in the second.
			Vector2 scale = ComputeHysteresisScale(useHorizontalMaxHysteresis, useVerticalMaxHysteresis);
			BoundingRect scaledXyBounds = GetScaledXyBounds(trackedScreenPhysicalSizeMm, scale);

			Vector2 notScale =
				ComputeHysteresisScale(!useHorizontalMaxHysteresis, !useVerticalMaxHysteresis);
			BoundingRect notScaledXyBounds = GetScaledXyBounds(trackedScreenPhysicalSizeMm, notScale);

			Vector2 intersection = RayCastXyPlane(directionVector, headPosition);
			HeadDirection hysteresisScaledDirection = ComputeDirectionFromIntersection(intersection, scaledXyBounds);
			HeadDirection actualDirection = ComputeDirectionFromIntersection(intersection, notScaledXyBounds);

			return new HeadDirectionResult(hysteresisScaledDirection, actualDirection);
		}

		private Vector2 ComputeHysteresisScale(bool useHorizontalMaxHysteresis, bool useVerticalMaxHysteresis) {
			double scaleX = ComputeHorizontalHysteresisScale(useHorizontalMaxHysteresis);
			double scaleY = ComputeVerticalHysteresisScale(useVerticalMaxHysteresis);
			return new Vector2(scaleX, scaleY);
		}

		private bool UseHorizontalMaxHysteresis(HeadDirection currentHeadDirection) {
			// Example: with an X interval of Min 0.9 and Max 1.1, a centered head stays Center
			// until the hit point leaves a box 1.1 screen widths wide. A head whose horizontal
			// part is not Center must come back inside 0.9 widths.
			return currentHeadDirection.ToHorizontalDirection() == HeadDirection.Center;
		}

		private bool UseVerticalMaxHysteresis(HeadDirection currentHeadDirection) {
			return currentHeadDirection.ToVerticalDirection() == HeadDirection.Center;
		}

		private double ComputeHorizontalHysteresisScale(bool useHorizontalMaxHysteresis) {
			return useHorizontalMaxHysteresis ? _scaleIntervalX.Max : _scaleIntervalX.Min;
		}

		private double ComputeVerticalHysteresisScale(bool useVerticalMaxHysteresis) {
			return useVerticalMaxHysteresis ? _scaleIntervalY.Max : _scaleIntervalY.Min;
		}

		/// <summary>
		/// Performs the same cast without hysteresis, classifying the hit against the caller's
		/// bounds exactly as given.
		/// </summary>
		public static HeadDirection ComputeDirectionFromRayPlaneIntersection(Vector3 headPosition,
			Vector3 directionVector, BoundingRect trackedScreenPhysicalBounds) {
			if (directionVector.Z >= 0) {
				return HeadDirection.Invalid;
			}

			Vector2 intersection = RayCastXyPlane(directionVector, headPosition);
			HeadDirection direction = ComputeDirectionFromIntersection(intersection, trackedScreenPhysicalBounds);

			return direction;
		}

		/// <summary>
		/// Builds rotation matrices for pitch (negated X), yaw (Y) and roll (negated Z), combines
		/// them as yaw × pitch × roll and transforms UnitZ. With zero rotation every matrix is the
		/// identity, so UnitZ stays (0, 0, 1) and becomes (0, 0, -1) after the negation below,
		/// which passes the Z &lt; 0 check in callers.
		/// </summary>
		public static Vector3 HeadRotationToDirectionVector(Vector3 headRotation) {
			double cosPitch = Math.Cos(-headRotation.X);
			double sinPitch = Math.Sin(-headRotation.X);
			Matrix pitchMat = Matrix.Identity;
			pitchMat.M22 = cosPitch;
			pitchMat.M23 = -sinPitch;
			pitchMat.M32 = sinPitch;
			pitchMat.M33 = cosPitch;

			double cosYaw = Math.Cos(headRotation.Y);
			double sinYaw = Math.Sin(headRotation.Y);
			Matrix yawMat = Matrix.Identity;
			yawMat.M11 = cosYaw;
			yawMat.M13 = sinYaw;
			yawMat.M31 = -sinYaw;
			yawMat.M33 = cosYaw;

			double cosRoll = Math.Cos(-headRotation.Z);
			double sinRoll = Math.Sin(-headRotation.Z);
			Matrix rollMat = Matrix.Identity;
			rollMat.M11 = cosRoll;
			rollMat.M12 = -sinRoll;
			rollMat.M21 = sinRoll;
			rollMat.M22 = cosRoll;

			Matrix m = Matrix.Identity;

			Matrix.Multiply(ref yawMat, ref pitchMat, out m);
			Matrix.Multiply(ref m, ref rollMat, out m);

			Vector3 transformedUnitZ;
			Vector3 unitZ = Vector3.UnitZ;
			Vector3.TransformRhs(ref unitZ, ref m, out transformedUnitZ);

			// And now we negate x and z, so we get a coordinate system where up is (0, 1, 0), right (1, 0, 0) and forward (0, 0, 1)
			transformedUnitZ.X = -transformedUnitZ.X;
			transformedUnitZ.Z = -transformedUnitZ.Z;
			return transformedUnitZ;
		}

		/// <summary>
		/// Intersects the ray from headPosition with the plane z = 0 using t = -q.Z / r.Z and hit =
		/// q + r·t. Example: a head at (0, 0, 600) with direction (0.1, 0, -1) gives t = 600 and a
		/// hit at (60, 0).
		/// </summary>
		public static Vector2 RayCastXyPlane(Vector3 directionVector, Vector3 headPosition) {
			Vector3 n = Vector3.UnitZ;

			Vector3 r = directionVector;
			Vector3 q = headPosition;

			double dotRN = Vector3.Dot(r, n);

			double rayCastDistance = -(Vector3.Dot(q, n) + 0) / dotRN;

			Vector3 hitPoint = q + Vector3.Multiply(r, rayCastDistance);

			return new Vector2(hitPoint.X, hitPoint.Y);
		}

		/// <summary>
		/// Returns a rectangle centered on the origin whose size is the display size times scale.
		/// Example: width 500, height 300 and scale (1.2, 0.8) give X from -300 to 300 and Y from
		/// -120 to 120.
		/// </summary>
		public static BoundingRect GetScaledXyBounds(Size trackedDisplayPhysicalDimensions, Vector2 scale) {
			double minX = (scale.X * trackedDisplayPhysicalDimensions.Width) * -0.5;
			double minY = (scale.Y * trackedDisplayPhysicalDimensions.Height) * -0.5;

			double maxX = minX + (scale.X * trackedDisplayPhysicalDimensions.Width);
			double maxY = minY + (scale.Y * trackedDisplayPhysicalDimensions.Height);
			return new BoundingRect(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// X is tested first, so corners win over edges. Comparisons are strict, so a point exactly
		/// on an edge counts as inside, and lower Y maps to Bottom.
		/// </summary>
		private static HeadDirection ComputeDirectionFromIntersection(Vector2 intersection,
			BoundingRect trackedScreenPhysicalBounds) {
			if (intersection.X < trackedScreenPhysicalBounds.Min.X) {
				if (intersection.Y < trackedScreenPhysicalBounds.Min.Y) {
					return HeadDirection.BottomLeft;
				}

				if (intersection.Y > trackedScreenPhysicalBounds.Max.Y) {
					return HeadDirection.TopLeft;
				}

				return HeadDirection.Left;
			}

			if (intersection.X > trackedScreenPhysicalBounds.Max.X) {
				if (intersection.Y < trackedScreenPhysicalBounds.Min.Y) {
					return HeadDirection.BottomRight;
				}

				if (intersection.Y > trackedScreenPhysicalBounds.Max.Y) {
					return HeadDirection.TopRight;
				}

				return HeadDirection.Right;
			}

			if (intersection.Y < trackedScreenPhysicalBounds.Min.Y) {
				return HeadDirection.Bottom;
			}

			if (intersection.Y > trackedScreenPhysicalBounds.Max.Y) {
				return HeadDirection.Top;
			}

			return HeadDirection.Center;
		}
	}
}
