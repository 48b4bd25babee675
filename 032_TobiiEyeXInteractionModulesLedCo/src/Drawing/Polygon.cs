/*
 * A polygon shape built from three or more vertices. Its local bounds enclose the vertices.
 * Three-point polygons are tested with a signed-area triangle check. Larger ones use even-odd ray
 * crossing, which treats self-overlapping regions as alternately inside and outside.
 */
using System;
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class Polygon : Shape
    {
        /// <summary>
        /// Holds the caller's array itself, so later edits to that array change the polygon without
        /// passing through the setter's checks.
        /// </summary>
        private Vector2[] _points;

        public Polygon(Vector2[] points)
            : this(points, DefaultFill)
        {
        }

        public Polygon(Vector2[] points, IBrush fill)
            : base(fill)
        {
            Points = points;
        }

        public Vector2[] Points
        {
            get { return _points; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Points is not allowed to be null");
                }
                if (value.Length < 3)
                {
                    throw new ArgumentException("Needs at least three points to form a polygon");
                }
                _points = value;
            }
        }

        public override Bounds LocalBounds => Bounds.ComputeBounds(_points);

        public override bool ContainsLocalPoint(float x, float y)
        {
            var p = new Vector2(x, y);
            var numPoints = _points.Length;

            // special case for triangles
            if (numPoints == 3)
            {
                return PointInTriangle(p, _points[0], _points[1], _points[2]);
            }

            return IsPointInPolygon(p);
        }

        private bool IsPointInPolygon(Vector2 p)
        {
            var outside = false;
            // j trails i, so each pass handles edge (j, i), and the first edge joins the last
            // vertex to the first.
            for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
            {
                // The straddle test keeps the edge's Y difference non-zero before dividing. The
                // second clause asks whether the edge crosses the horizontal line through p to the
                // right of p.
                if ((_points[i].Y > p.Y) != (_points[j].Y > p.Y) &&
                    p.X < (_points[j].X - _points[i].X) * (p.Y - _points[i].Y) / (_points[j].Y - _points[i].Y) + _points[i].X)
                {
                    // Flips on every crossing, so the result is true after an odd count, meaning p
                    // is inside. For the square (0,0),(4,0),(4,4),(0,4) and p (1,1), only the x=4
                    // edge crosses to the right, giving true.
                    outside = !outside;
                }
            }
            return outside;
        }

        private static bool PointInTriangle(Vector2 p, Vector2 p0, Vector2 p1, Vector2 p2)
        {
            // s and t are the point's weights toward p2 and p1, scaled by A, which is twice the
            // signed area. For triangle (0,0),(2,0),(0,2) and p (0.5,0.5), s=1, t=1 and A=4, so
            // s+t=2 ≤ 4 and p is inside.
            var s = p0.Y * p2.X - p0.X * p2.Y + (p2.Y - p0.Y) * p.X + (p0.X - p2.X) * p.Y;
            var t = p0.X * p1.Y - p0.Y * p1.X + (p0.Y - p1.Y) * p.X + (p1.X - p0.X) * p.Y;
            if ((s < 0) != (t < 0))
            {
                return false;
            }
            var A = -p1.Y * p2.X + p0.Y * (p2.X - p1.X) + p0.X * (p1.Y - p2.Y) + p1.X * p2.Y;
            // Flipping all three signs handles clockwise vertex order. Because s>0 and t>0 are
            // strict, points on two of the edges are outside, while s+t ≤ A keeps the third edge
            // inside.
            if (A < 0.0)
            {
                s = -s;
                t = -t;
                A = -A;
            }
            return s > 0 && t > 0 && (s + t) <= A;
        }

        public override string ToString()
        {
            return new StringBuilder()
                .Append(GetType().Name).Append('{')
                .Append("Fill").Append('=').Append(Fill)
                .Append("Points").Append('=').Append(Points)
                .Append('}')
                .ToString();
        }
    }
}
