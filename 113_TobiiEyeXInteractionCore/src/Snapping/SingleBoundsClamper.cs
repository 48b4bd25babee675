using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Snapping
{
    /// <summary>
    /// Clampes to a single rectangle 
    /// </summary>
    public class SingleBoundsClamper : BoundsClamperBase
    {
        readonly Rectangle _bounds;
        readonly double _clampMarginX;
        readonly double _clampMarginY;

        /// <summary>
        /// Construct a Clamp object based on a given set of zones.
        /// </summary>
        /// <param name="bounds">bounds</param>
        /// <param name="clampMarginX">margin of bounds in x axis</param>
        /// <param name="clampMarginY">margin of bounds in y axis</param>
        public SingleBoundsClamper(Rectangle bounds, double clampMarginX, double clampMarginY)
        {
            _bounds = bounds;
            _clampMarginX = clampMarginX;
            _clampMarginY = clampMarginY;
        }

        /// <summary>
        /// Tries to clamp the target to be within the snapping boundaries.
        /// </summary>
        /// <param name="target">The target point to clamp.</param>
        /// <returns></returns>
        public override bool TryClamp(ref Vector2 target)
        {
            // A zero vector counts as no target and is left unchanged, so a real point at the
            // origin is never clamped.
            if (target == Vector2.Zero)
            {
                return false;
            }

            // The margins grow the rectangle on each side; with bounds 0..100 and margin 10 the
            // target is kept within -10..110.
            Rectangle snappingRectangle = Rectangle.Inflate(_bounds, _clampMarginX, _clampMarginY);

            // Unlike the threshold clamper, every non-zero target is clamped, however far away it
            // is.
            target = Clamp(target, snappingRectangle);
            return true;
        }
    }
}
