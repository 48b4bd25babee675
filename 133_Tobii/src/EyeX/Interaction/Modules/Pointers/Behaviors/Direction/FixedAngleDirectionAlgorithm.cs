using System;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction {
	/// <summary>
	/// Classifies only left, right or centre from the yaw angle; the return threshold forms a
	/// hysteresis band between it and the turn threshold.
	/// </summary>
	public sealed class FixedAngleDirectionAlgorithm : IDirectionAlgorithm {
		private readonly double _thresholdAngleRad;
		private readonly double _returnThresholdAngleRad;

		public FixedAngleDirectionAlgorithm(double thresholdAngleDegrees, double returnThresholdAngleDegrees) {
			_thresholdAngleRad = MathHelper.ToRadians(thresholdAngleDegrees);
			_returnThresholdAngleRad = MathHelper.ToRadians(returnThresholdAngleDegrees);
		}

		/// <summary>
		/// Only yaw is used, so position and the other rotation axes need not be valid.
		/// </summary>
		public bool IsValidInput(AggregatedHeadPosition position, AggregatedHeadRotation rotation) {
			return rotation.HeadRotationValidity.IsValidY;
		}

		public HeadDirectionResult ComputeDirection(
			HeadDirection currentHeadDirection,
			Vector3 position,
			Vector3 rotationRad,
			Size trackedScreenPhysicalSizeMm) {
			double absRotY = Math.Abs(rotationRad.Y);

			// Yaw beyond ±π lies outside a normalised angle range and is treated as invalid.
			if (absRotY > Math.PI) {
				// Rotation is invalid.
				return HeadDirectionResult.Invalid;
			}

			// Positive yaw maps to Left and negative to Right, matching the sign convention of the
			// rotation input.
			if (absRotY > _thresholdAngleRad) {
				// Head is tilted. This explicitly means that we don't need to check the return threshold.
				if (rotationRad.Y > 0) {
					// Tilted right.
					return new HeadDirectionResult(HeadDirection.Left);
				} else {
					// Tilted left.
					return new HeadDirectionResult(HeadDirection.Right);
				}
			}

			// Head is not tilted. This potentially means that the return threshold is relevant.
			if (absRotY <= _returnThresholdAngleRad) {
				// Head is sufficiently straight. Point at the center of the screen.
				return new HeadDirectionResult(HeadDirection.Center);
			}

			// Keep the current point.
			return new HeadDirectionResult(currentHeadDirection);
		}
	}
}
