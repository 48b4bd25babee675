/*
 * A thick straight segment shape. A point is inside when its projection onto the Start-to-End axis
 * lies between the projections of the two endpoints and its perpendicular distance from the line
 * is at most half the thickness. Local bounds come from the four corners of that flat-ended band.
 */
using System;
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class Line : Shape
    {
        /// <summary>
        /// Kept at zero or more by the Thickness setter.
        /// </summary>
        private float _thickness;

        public Line(float startX, float startY,
                    float endX, float endY,
                    float thickness)
            : this(new Vector2(startX, startY), new Vector2(endX, endY), thickness)
        {
        }

        public Line(float startX, float startY,
                    float endX, float endY,
                    float thickness,
                    IBrush fill)
            : this(new Vector2(startX, startY), new Vector2(endX, endY), thickness, fill)
        {
        }

        public Line(Vector2 start, Vector2 end, float thickness)
            : this(start, end, thickness, DefaultFill)
        {
        }

        public Line(Vector2 start, Vector2 end, float thickness, IBrush fill)
            : base(fill)
        {
            Start = start;
            End = end;
            Thickness = thickness;
        }

        public Vector2 Start { get; set; }

        public Vector2 End { get; set; }

        public float Thickness
        {
            get { return _thickness; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Thickness must be zero or greater");
                }
                _thickness = value;
            }
        }

        /// <summary>
        /// The corners sit half the thickness either side of each endpoint, so the ends are flat
        /// and the bounds do not extend past Start or End.
        /// </summary>
        public override Bounds LocalBounds => Bounds.ComputeBounds(ComputeCorners());

        /// <summary>
        /// For example, with Start (0,0), End (10,0) and thickness 2, the point (5, 0.8) projects
        /// to 50, which lies within [0, 100], and its distance 0.8 is at most 1, so it is inside.
        /// The point (11, 0) projects to 110 and is outside.
        /// </summary>
        public override bool ContainsLocalPoint(float x, float y)
        {
            var p = new Vector2(x, y);

            // The projections are not divided by the segment length. All three share the same
            // scale factor, so comparing them still gives the correct order.
            var p0DotProduct = ProjectPointOnLine(p);
            var s0DotProduct = ProjectPointOnLine(Start);
            var s1DotProduct = ProjectPointOnLine(End);
            var minS = Math.Min(s0DotProduct, s1DotProduct);
            var maxS = Math.Max(s0DotProduct, s1DotProduct);

            if (p0DotProduct > maxS || p0DotProduct < minS)
            {
                return false;
            }

            // A point exactly half the thickness from the line counts as inside.
            return !(Distance(p) > Thickness / 2f);
        }

        /// <summary>
        /// Returns the distance along the line from Start, multiplied by the segment length, with
        /// the sign showing direction.
        /// </summary>
        private float ProjectPointOnLine(Vector2 point)
        {
            var e1 = End - Start;
            var p0 = point - Start;
            return e1.DotProduct(p0);
        }

        private double Distance(Vector2 point)
        {
            var l = End - Start;
            // The magnitude of the cross product is the parallelogram area. Dividing by the base
            // length leaves the perpendicular distance to the infinite line through Start and End.
            return Math.Abs(l.CrossProduct(Start - point)) / l.Magnitude;
        }

        private Vector2[] ComputeCorners()
        {
            var tangent = End - Start;
            // Swapping the components and negating one turns the tangent by 90 degrees. It is
            // normalized so that only Thickness sets the offset.
            var perpendicularNormal = new Vector2(tangent.Y, -tangent.X);
            perpendicularNormal.Normalize();
            var halfThicknessBasis = perpendicularNormal * Thickness * 0.5f;
            return new[]
            {
                Start - halfThicknessBasis,
                Start + halfThicknessBasis,
                End - halfThicknessBasis,
                End + halfThicknessBasis
            };
        }

        public override string ToString()
        {
            return new StringBuilder()
                .Append(GetType().Name).Append('{')
                .Append("Fill").Append('=').Append(Fill)
                .Append("Start").Append('=').Append(Start)
                .Append("End").Append('=').Append(End)
                .Append('}')
                .ToString();
        }
    }
}
