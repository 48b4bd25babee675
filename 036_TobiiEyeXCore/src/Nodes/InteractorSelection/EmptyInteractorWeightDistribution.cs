/*
 * Supplies a weight distribution that gives an interactor no weight anywhere. Every sample returns
 * 0.0, no adjusted scoring box is reported, and one shared instance is exposed through Default.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection {
    /// <summary>
    /// Empty interactor weight distribution
    /// </summary>
    public class EmptyInteractorWeightDistribution : IInteractorWeightDistribution {
        public static EmptyInteractorWeightDistribution Default = new EmptyInteractorWeightDistribution();

        /// <inheritdoc />
        public double SampleWeightAtPoint(double x, double y, bool interactorContainsPoint) {
            return 0.0;
        }

        /// <summary>
        /// Reports Rectangle.Empty with isAdjusted false, so the returned box carries no size
        /// information.
        /// </summary>
        public void GetAdjustedBoundingBoxForScoring(out Rectangle adjustedRectangle, out bool isAdjusted) {
            adjustedRectangle = Rectangle.Empty;
            isAdjusted = false;
        }

        public bool IsSolidWeightDistribution => true;
    }
}
