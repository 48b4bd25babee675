using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
    /// <summary>
    /// For activatable interactors: the centre disc weighs most, and the weight slopes down to the
    /// edge weight at the corners of the bounds.
    /// </summary>
    public class VolcanoInteractorWeightDistribution : CenterWeightedInteractorWeightDistributionBase
    {
        private readonly double _slopeLength;

        public VolcanoInteractorWeightDistribution(Rectangle interactorBoundingBox, double patternAreaRadius)
            : base(interactorBoundingBox, patternAreaRadius)
        {
            var halfDiagonal = MathHelper.Sqrt(interactorBoundingBox.Width * interactorBoundingBox.Width +
                                               interactorBoundingBox.Height * interactorBoundingBox.Height) / 2;
            _slopeLength = MathHelper.Max(halfDiagonal - CenterAreaRadius, 1e-6);
        }

        protected override double SampleWeightAtPointOutsideCenter(double x, double y, double distanceFromCenterSqr)
        {
            var fraction = MathHelper.Clamp((MathHelper.Sqrt(distanceFromCenterSqr) - CenterAreaRadius) / _slopeLength, 0.0, 1.0);
            return CenterAreaWeight + (EdgeWeight - CenterAreaWeight) * fraction;
        }
    }
}
