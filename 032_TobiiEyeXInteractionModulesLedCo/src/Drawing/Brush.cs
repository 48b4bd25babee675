/*
 * Abstract base for brushes that return a color for a point within given bounds, with shared
 * helpers for the overall opacity of a color set and for Euclidean distances.
 */
using System;
using System.Linq;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public abstract class Brush : IBrush
    {
        public abstract bool IsOpaque { get; }
        public abstract Color GetColor(Bounds bounds, Vector2 point);

        protected static bool DetermineOpacity(Color[] colors)
        {
            // True only if every color is opaque; an empty array counts as opaque.
            return colors.All(t => t.IsOpaque);
        }

        protected static float Distance(float x, float y)
        {
            return (float)Math.Sqrt(SqrDistance(x, y));
        }

        protected static float SqrDistance(float x, float y)
        {
            return x * x + y * y;
        }

        protected static float Distance(Vector2 a, Vector2 b)
        {
            return (float)Math.Sqrt(SqrDistance(a, b));
        }

        protected static float Distance(float x0, float y0, float x1, float y1)
        {
            return (float)Math.Sqrt(SqrDistance(x0, y0, x1, y1));
        }

        protected static float SqrDistance(Vector2 a, Vector2 b)
        {
            return SqrDistance(a.X, a.Y, b.X, b.Y);
        }

        /// <summary>
        /// The two-point forms reduce to the offset form, so every distance comes from one x*x +
        /// y*y computation.
        /// </summary>
        protected static float SqrDistance(float x0, float y0, float x1, float y1)
        {
            return SqrDistance(x1 - x0, y1 - y0);
        }
    }
}
