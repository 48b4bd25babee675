/*
 * Colours a point by where it falls along the start-to-end axis. The point is projected onto that
 * axis and scaled to 0..1 between the projections of start and end. The result is clamped and
 * passed to the inherited interpolation. In proportional mode the point is first turned into
 * fractions of the given bounds, so start and end are in 0..1 units.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class LinearGradientBrush : GradientBrush
    {
        private readonly Vector2 _start;
        private readonly Vector2 _end;
        private readonly float _dpMin;
        private readonly float _dpMax;
        private readonly float _dpRange;
        private readonly Vector2 _e1;

        public LinearGradientBrush(Vector2 start, Vector2 end, bool proportional, Color[] colors, float[] positions)
            : base(proportional, colors, positions)
        {
            _start = start;
            _end = end;
            _e1 = end - start;
            // dp1 is always zero, since start minus start is zero, and dp2 is the squared length
            // of start-to-end. For example, start (0,0) and end (10,0) give a range of 0 to 100.
            var dp1 = ProjectPointOnLine(_start);
            var dp2 = ProjectPointOnLine(_end);
            _dpMin = Math.Min(dp1, dp2);
            _dpMax = Math.Max(dp1, dp2);
            _dpRange = _dpMax - _dpMin;
        }

        public override Color GetColor(Bounds bounds, Vector2 point)
        {
            if (IsProportional)
            {
                // Converts to fractions of the bounds. For example, x 15 in bounds from 10 to 20
                // becomes 0.5.
                var pointX = (point.X - bounds.Min.X) / bounds.Width;
                var pointY = (point.Y - bounds.Min.Y) / bounds.Height;
                point = new Vector2(pointX, pointY);
            }
            // With the example axis, the point (5, 3) projects to 50, so its position is 0.5. The
            // perpendicular offset does not matter.
            var normalizedPosition = (ProjectPointOnLine(point) - _dpMin) / _dpRange;
            // Clamping gives points beyond either end the end colour.
            var position = normalizedPosition < 0 ? 0f : normalizedPosition > 1 ? 1f : normalizedPosition;
            return GetInterpolatedColor(position);
        }

        private float ProjectPointOnLine(Vector2 point)
        {
            var p0 = point - _start;
            return _e1.DotProduct(p0);
        }
    }
}
