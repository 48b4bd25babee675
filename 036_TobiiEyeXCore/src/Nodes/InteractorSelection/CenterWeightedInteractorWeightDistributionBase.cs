using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection {
    /// <summary>
    /// Weights a gaze sample highest inside a fixed-radius centre disc, hands points outside it to
    /// the subclass, and gives zero outside the bounds.
    /// </summary>
    public abstract class CenterWeightedInteractorWeightDistributionBase : MinimumSizeAdjustingInteractorWeightDistributionBase {
        // All values are in DIP units. Only valid at interaction bounds size 15x15
        private const double InteractorHighWeightCenterAreaWeight = 10.0;
        private const double InteractorEdgeWeight = 2.0;

        private const double RadiusOfWeightEquivalentArea = 7.937499999999999;

        private const double
            RadiusOfHighWeightArea = 5.291666666666666;

        private const double
            WeightFactorOfWeightEquivalentArea = 1.5; // Used to ensure that we don't use the lowest possible weight for the equivalent area

        private const double SmallAreaWeightAdjustmentK = -0.18897637795275593;
        private const double SmallAreaWeightAdjustmentM = 2.5; // 1.5 - k * minimumSize

        private const double ThinnestDimensionMinSize = 2.645833333333333;
        private const double LargestDimensionMaxSize = 66.14583333333333;

        // For larger interactors, return a weight based on the clamped area between SmallestLimitArea and LargestLimitArea
        private const double
            SmallestLimitArea = 350.0217013888888;
        private const double LargestLimitArea = 840.0520833333331;

        protected readonly double InteractorCenterX;
        protected readonly double InteractorCenterY;
        protected readonly double CenterAreaRadius;
        protected readonly double CenterAreaRadiusSqr;
        protected readonly double CenterAreaWeight;
        protected readonly double EdgeWeight;

        protected abstract double SampleWeightAtPointOutsideCenter(double x, double y, double distanceFromCenterSqr);

        protected CenterWeightedInteractorWeightDistributionBase(Rectangle interactorBoundingBox, double patternAreaRadius)
            : base(interactorBoundingBox) {
            InteractorCenterX = InteractorBoundingBox.Center.X;
            InteractorCenterY = InteractorBoundingBox.Center.Y;
            CenterAreaRadius = RadiusOfHighWeightArea;
            CenterAreaRadiusSqr = InteractorHighWeightCenterAreaRadiusSqr;

            // Initial center weight and edge weight
            var centerAreaWeight = InteractorHighWeightCenterAreaWeight;
            var edgeWeight = InteractorEdgeWeight;

            // Special case to handle small areas
            var area = interactorBoundingBox.Width * interactorBoundingBox.Height;
            // Radius of the circle with the same area as the box, so for a 15x15 box this is about
            // 8.46.
            var largestDimension = MathHelper.Sqrt(area / Math.PI);
            if (largestDimension <
                RadiusOfWeightEquivalentArea * (patternAreaRadius / 15.874999999999998)) // adjusted for pattern area size being larger than 15x15
            {
                var enlargedCenterAreaWeight = WeightFactorOfWeightEquivalentArea * centerAreaWeight;
                // Linear weight boost that falls as the radius grows; the constants are chosen so
                // the factor is 1.5 at the minimum size.
                var enlargedCenterAreaWeightSmall = (SmallAreaWeightAdjustmentK * largestDimension + SmallAreaWeightAdjustmentM) * centerAreaWeight;

                centerAreaWeight = (largestDimension < RadiusOfHighWeightArea)
                    ? enlargedCenterAreaWeight
                    : enlargedCenterAreaWeightSmall;
            }

            // Clamp the thinnest and widest dimensions of the interactor for scoring purposes
            double thinnestDimensionForScoring =
                MathHelper.Clamp(MathHelper.Min(interactorBoundingBox.Width, interactorBoundingBox.Height), ThinnestDimensionMinSize,
                    LargestDimensionMaxSize);

            // For thin interactors the edge weight is raised towards the centre weight, so weight
            // stays more even across a narrow target.
            if (thinnestDimensionForScoring < InteractorHighWeightCenterAreaDiameter) {
                edgeWeight = InteractorEdgeWeight + (centerAreaWeight - InteractorEdgeWeight) *
                             (1 - (MathHelper.Max(thinnestDimensionForScoring, ThinnestDimensionMinSize) - ThinnestDimensionMinSize) /
                              RadiusOfWeightEquivalentArea);
            }
            else {
                // Weight slopes down with increasing area for larger interactors
                var widestDimensionForScoring =
                    MathHelper.Min(MathHelper.Max(interactorBoundingBox.Width, interactorBoundingBox.Height), LargestDimensionMaxSize);
                var areaForScoring = MathHelper.Min(thinnestDimensionForScoring * widestDimensionForScoring, LargestLimitArea);

                // For areas between the limits the centre weight slides linearly down to the edge
                // weight; at LargestLimitArea the two are equal.
                if (areaForScoring > SmallestLimitArea) {
                    centerAreaWeight = edgeWeight + (centerAreaWeight - edgeWeight) *
                                       (1 - (areaForScoring - SmallestLimitArea) / (LargestLimitArea - SmallestLimitArea));
                }
            }

            CenterAreaWeight = centerAreaWeight;
            EdgeWeight = edgeWeight;
        }

        public override double SampleWeightAtPoint(double x, double y, bool interactorContainsPoint) {
            var deltaX = InteractorCenterX - x;
            var deltaY = InteractorCenterY - y;
            var distanceFromCenterSqr = deltaX * deltaX + deltaY * deltaY;

            // The center of the interactor is treated as a separate case
            if (distanceFromCenterSqr < CenterAreaRadiusSqr) {
                return CenterAreaWeight;
            }

            // Outside the center of the interactor we check bounds, as we only want weight inside the interactor's bounds
            if (interactorContainsPoint) {
                return SampleWeightAtPointOutsideCenter(x, y, distanceFromCenterSqr);
            }

            return 0.0;
        }
    }
}
