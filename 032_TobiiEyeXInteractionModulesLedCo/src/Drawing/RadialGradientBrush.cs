/*
 * Colours a point by its distance from a centre. In absolute mode the distance from the given
 * centre is divided by the radius. In proportional mode the stored centre and radius are not used,
 * and the distance from the bounds centre is scaled by the bounds size. Either way, the position
 * goes to the inherited interpolation.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class RadialGradientBrush : GradientBrush
    {
        private Vector2 _center;
        private float _radius;

        public RadialGradientBrush(float radius, Vector2 center, bool proportional, Color[] colors, float[] positions)
            : base(proportional, colors, positions)
        {
            if (radius < 0f)
            {
                throw new ArgumentException("radius must be greater or equal to zero");
            }
            _radius = radius;
            _center = center;
        }

        public override Color GetColor(Bounds bounds, Vector2 point)
        {
            if (IsProportional)
            {
                var width = bounds.Width;
                var height = bounds.Height;
                var dx = bounds.Center.X - point.X;
                var dy = bounds.Center.Y - point.Y;
                // Both components are divided by half of their own extent, and the one for the
                // shorter side is then multiplied by the aspect ratio. For bounds 20 by 10, wh is
                // 2, so 10 units right of centre and 2.5 units above both give a component of 1.
                var wh = width / height;
                var position = wh >= 1
                    ? Distance(2 * dx / width, 2 * dy / height * wh)
                    : Distance(2 * dx / width * wh, 2 * dy / height);
                return GetInterpolatedColor(position);
            }
            else
            {
                // For example, radius 5 and a point 10 units from the centre give position 2.
                var position = Distance(_center.X - point.X, _center.Y - point.Y) / _radius;
                return GetInterpolatedColor(position);
            }
        }
    }
}
