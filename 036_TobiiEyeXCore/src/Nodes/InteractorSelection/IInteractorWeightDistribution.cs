using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
    /// <summary>
    /// How much a gaze sample at a point counts for one interactor when it is scored.
    /// </summary>
    public interface IInteractorWeightDistribution
    {
        double SampleWeightAtPoint(double x, double y, bool interactorContainsPoint);

        /// <summary>
        /// The box that scoring may look in besides the interactor's own bounds; isAdjusted tells
        /// whether it differs from them (and so is to be looked in at all).
        /// </summary>
        void GetAdjustedBoundingBoxForScoring(out Rectangle adjustedRectangle, out bool isAdjusted);

        /// <summary>
        /// True when every point of the bounds carries weight.
        /// </summary>
        bool IsSolidWeightDistribution { get; }
    }
}
