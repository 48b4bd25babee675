using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Snapping
{
    /// <summary>
    /// Clampes to a single rectangle within a threshold.
    /// </summary>
    public class SingleBoundsWithThresholdClamper : BoundsClamperBase
    {
        readonly Rectangle _bounds;
        readonly double _snappingThreshold;
        readonly double _clampMargin;

        /// <summary>
        /// Construct a Clamp object based on a given set of zones.
        /// </summary>
        /// <param name="bounds">bounds</param>
        /// <param name="snappingThreshold">a margin surrounding given bounds which specifies snapping margin</param>
        /// <param name="clampMargin">a margin surrounding given bounds, but inside of it which specifies margin for clamping</param>
        public SingleBoundsWithThresholdClamper(Rectangle bounds, double snappingThreshold, double clampMargin)
        {
            _bounds = bounds;
            _snappingThreshold = snappingThreshold;
            _clampMargin = clampMargin;
        }

        /// <summary>
        /// Tries to clamp the target to be within the snapping boundaries.
        /// </summary>
        /// <param name="target">The target point to clamp.</param>
        /// <returns></returns>
        public override bool TryClamp(ref Vector2 target)
        {
            // Only targets within the snapping threshold of the bounds are clamped. With bounds
            // 0..100 and a threshold of 20, x = 115 qualifies and x = 130 does not.
            if (target == Vector2.Zero || 
                !Rectangle.Inflate(_bounds, _snappingThreshold, _snappingThreshold).Contains(target))
            {
                // Snapping boundary is no application at all or target point is outside of it.
                return false;
            }

            // The clamp margin may differ from the threshold; a negative margin shrinks the
            // rectangle, which pulls targets inside the bounds.
            Rectangle snappingRectangle = Rectangle.Inflate(_bounds, _clampMargin, _clampMargin);

            target = Clamp(target, snappingRectangle);
            return true;

        }
    }
}
