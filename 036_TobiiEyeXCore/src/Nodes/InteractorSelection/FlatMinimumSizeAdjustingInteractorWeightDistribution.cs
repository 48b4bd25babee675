/*
 * Gives an interactor one constant weight for every sampled point. The weight is fixed at
 * construction from the area of the minimum-size-adjusted bounding box that the base class
 * provides. It is 2.0 by default, and small boxes get more weight so that weight times area stays
 * at 2 × WeightEquivalentArea.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection {
    public class FlatMinimumSizeAdjustingInteractorWeightDistribution : MinimumSizeAdjustingInteractorWeightDistributionBase {
        // All values are in DIP units. Only valid at interaction bounds size 15x15
        private const double WeightEquivalentArea = 700.0434027777776; // 26.4583333333^2     

        protected readonly double FlatMinimumSizeAdjustedWeight;

        protected readonly double AdjustedBoundingBoxLeft;
        protected readonly double AdjustedBoundingBoxRight;
        protected readonly double AdjustedBoundingBoxTop;
        protected readonly double AdjustedBoundingBoxBottom;

        public FlatMinimumSizeAdjustingInteractorWeightDistribution(Rectangle interactorBoundingBox, double patternAreaRadius)
            : base(interactorBoundingBox) {
            AdjustedBoundingBoxLeft = MinimumSizeAdjustedBoundingBox.X;
            AdjustedBoundingBoxRight = MinimumSizeAdjustedBoundingBox.Right;
            AdjustedBoundingBoxTop = MinimumSizeAdjustedBoundingBox.Y;
            AdjustedBoundingBoxBottom = MinimumSizeAdjustedBoundingBox.Bottom;

            // Initial weight
            var flatWeight = 2.0;

            // Special case to handle small areas
            var area = MinimumSizeAdjustedBoundingBox.Width * MinimumSizeAdjustedBoundingBox.Height;
            // The threshold grows with patternAreaRadius divided by 15.875. At radius 15.875 it
            // equals WeightEquivalentArea (about 700.04). At radius 31.75 it doubles to about
            // 1400.09, so an area of 1000 then gets a weight of about 1.4, below the default.
            if (area < WeightEquivalentArea * (patternAreaRadius / 15.874999999999998)) // adjusted for pattern area size being larger than 15x15
            {
                // The weight is inverse to area. An area of 350.02, half of WeightEquivalentArea,
                // gives 1400.09 / 350.02 = 4.0.
                flatWeight = (WeightEquivalentArea * 2) / area;
            }

            FlatMinimumSizeAdjustedWeight = flatWeight;
        }

        /// <summary>
        /// x, y and interactorContainsPoint are ignored, so points outside the interactor get the
        /// same weight as points inside it.
        /// </summary>
        public override double SampleWeightAtPoint(double x, double y, bool interactorContainsPoint) {
            return FlatMinimumSizeAdjustedWeight;
        }

        /// <inheritdoc />
        public override bool IsSolidWeightDistribution => true;
    }
}
