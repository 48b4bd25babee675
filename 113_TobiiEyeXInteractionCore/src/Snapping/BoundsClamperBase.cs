using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Snapping
{
    /// <summary>
    /// Base for clampers that pull a target point into a rectangle.
    /// </summary>
    public abstract class BoundsClamperBase : IBoundsClamper
    {
        public abstract bool TryClamp(ref Vector2 target);

        /// <summary>
        /// The nearest point of the rectangle; a point inside it is returned unchanged.
        /// </summary>
        protected static Vector2 Clamp(Vector2 target, Rectangle bounds)
        {
            return new Vector2(
                Math.Max(bounds.Left, Math.Min(bounds.Right, target.X)),
                Math.Max(bounds.Top, Math.Min(bounds.Bottom, target.Y)));
        }
    }
}
