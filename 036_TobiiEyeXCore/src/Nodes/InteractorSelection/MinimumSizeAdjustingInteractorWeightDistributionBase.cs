using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
    /// <summary>
    /// Base of the distributions that score a small interactor as if it were at least as large as
    /// the high-weight centre area, grown around its own centre.
    /// </summary>
    public abstract class MinimumSizeAdjustingInteractorWeightDistributionBase : IInteractorWeightDistribution
    {
        // All values are in DIP units (mm), like the distributions built on this class.
        protected const double InteractorHighWeightCenterAreaDiameter = 10.583333333333332;
        protected const double InteractorHighWeightCenterAreaRadiusSqr =
            InteractorHighWeightCenterAreaDiameter / 2 * (InteractorHighWeightCenterAreaDiameter / 2);

        protected readonly Rectangle InteractorBoundingBox;
        protected readonly Rectangle MinimumSizeAdjustedBoundingBox;
        private readonly bool _isAdjusted;

        protected MinimumSizeAdjustingInteractorWeightDistributionBase(Rectangle interactorBoundingBox)
        {
            InteractorBoundingBox = interactorBoundingBox;

            var width = MathHelper.Max(interactorBoundingBox.Width, InteractorHighWeightCenterAreaDiameter);
            var height = MathHelper.Max(interactorBoundingBox.Height, InteractorHighWeightCenterAreaDiameter);
            _isAdjusted = width > interactorBoundingBox.Width || height > interactorBoundingBox.Height;

            var center = interactorBoundingBox.Center;
            MinimumSizeAdjustedBoundingBox = _isAdjusted
                ? new Rectangle(center.X - width / 2, center.Y - height / 2, width, height)
                : interactorBoundingBox;
        }

        public abstract double SampleWeightAtPoint(double x, double y, bool interactorContainsPoint);

        public void GetAdjustedBoundingBoxForScoring(out Rectangle adjustedRectangle, out bool isAdjusted)
        {
            adjustedRectangle = MinimumSizeAdjustedBoundingBox;
            isAdjusted = _isAdjusted;
        }

        public virtual bool IsSolidWeightDistribution => true;
    }
}
