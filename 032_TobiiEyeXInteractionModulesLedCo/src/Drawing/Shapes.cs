/*
 * Shapes defined in local coordinates: an annular sector, a circle and an axis-aligned ellipse.
 * Each gives an axis-aligned local bounding box and a point-containment test, which the sample
 * patterns call after their bounds check. Each also formats itself as its type name followed by
 * name=value pairs in braces.
 */
using System;
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class Arc : Shape
    {
        /// <summary>
        /// The setters clamp both radii to be non-negative.
        /// </summary>
        private float _innerRadius;
        private float _outerRadius;

        public Arc(float centerX, float centerY, float startAngle, float endAngle, float outerRadius, float innerRadius)
            : this(new Vector2(centerX, centerY), startAngle, endAngle, outerRadius, innerRadius, DefaultFill)
        {
        }

        public Arc(
            float centerX,
            float centerY,
            float startAngle,
            float endAngle,
            float outerRadius,
            float innerRadius,
            IBrush fill)
            : this(new Vector2(centerX, centerY), startAngle, endAngle, outerRadius, innerRadius, fill)
        {
        }

        public Arc(Vector2 center, float startAngle, float endAngle, float outerRadius, float innerRadius)
            : this(center, startAngle, endAngle, outerRadius, innerRadius, DefaultFill)
        {
        }

        public Arc(Vector2 center, float startAngle, float endAngle, float outerRadius, float innerRadius, IBrush fill)
            : base(fill)
        {
            // Assigning through the properties applies the radius clamping. An inner radius larger
            // than the outer one leaves no point inside.
            Center = center;
            StartAngle = startAngle;
            EndAngle = endAngle;
            OuterRadius = outerRadius;
            InnerRadius = innerRadius;
        }

        public Vector2 Center { get; set; }

        public float InnerRadius
        {
            get { return _innerRadius; }
            set { _innerRadius = Math.Max(value, 0); }
        }

        public float OuterRadius
        {
            get { return _outerRadius; }
            set { _outerRadius = Math.Max(value, 0); }
        }

        /// <summary>
        /// Angles are in degrees, as the comparison with the RadiansToDegrees output shows, and any
        /// value is accepted.
        /// </summary>
        public float StartAngle { get; set; }

        public float EndAngle { get; set; }

        public override Bounds LocalBounds
        {
            // The box covers the whole outer circle whatever the angles are, so it can be larger
            // than the sector.
            get { return new Bounds(Center.X - OuterRadius, Center.Y - OuterRadius, Center.X + OuterRadius, Center.Y + OuterRadius); }
        }

        public override bool ContainsLocalPoint(float x, float y)
        {
            // Angles are compared raw here, before normalization, so a sector crossing 0 degrees
            // needs e.g. start 350 and end 370 rather than end 10.
            if (StartAngle > EndAngle)
            {
                return false;
            }

            float dx = x - Center.X;
            float dy = y - Center.Y;
            // Comparing the squared distance against the squared radii avoids a square root; both
            // ring edges count as inside.
            float dist = dx * dx + dy * dy;
            if (dist > OuterRadius * OuterRadius || dist < InnerRadius * InnerRadius)
            {
                return false;
            }

            // Atan2 returns a value in (-pi, pi], so the angle is in (-180, 180] degrees before
            // normalization.
            var angle = (float)RadiansToDegrees(Math.Atan2(dy, dx));
            return AngleIsBetween(angle, StartAngle, EndAngle);
        }

        private static bool AngleIsBetween(float angle, float start, float end)
        {
            angle = NormalizeAngle(angle);
            start = NormalizeAngle(start);
            end = NormalizeAngle(end);
            // After normalizing into [0, 360), start < end is a plain range; otherwise the range
            // wraps past 0. E.g. 350..370 becomes 350..10, which matches angles >= 350 or <= 10.
            // 0..360 becomes 0..0, which matches every angle.
            return (start < end)
                ? start <= angle && angle <= end
                : start <= angle || angle <= end;
        }

        private static float NormalizeAngle(float angle)
        {
            const float circleCircumference = 360;
            // C# % keeps the sign of the dividend, so adding 360 and taking % again maps any value
            // into [0, 360); e.g. -90 gives 270.
            return ((circleCircumference + (angle % circleCircumference)) % circleCircumference);
        }

        private static double RadiansToDegrees(double angle)
        {
            const double circleCircumference = 2 * Math.PI;
            angle %= circleCircumference;
            return angle * (180.0d / Math.PI);
        }

        public override String ToString()
        {
            return new StringBuilder()
                .Append(GetType().Name).Append('{')
                .Append("Fill").Append('=').Append(Fill)
                .Append("Center").Append('=').Append(Center)
                .Append("StartAngle").Append('=').Append(StartAngle)
                .Append("EndAngle").Append('=').Append(EndAngle)
                .Append("InnerRadius").Append('=').Append(InnerRadius)
                .Append("OuterRadius").Append('=').Append(OuterRadius)
                .Append('}')
                .ToString();
        }
    }

    public sealed class Circle : Shape
    {
        private float _radius;

        public Circle(float centerX, float centerY, float radius) : this(centerX, centerY, radius, DefaultFill)
        {
        }

        public Circle(float centerX, float centerY, float radius, IBrush fill) : this(new Vector2(centerX, centerY), radius, fill)
        {
        }

        public Circle(Vector2 center, float radius) : this(center, radius, DefaultFill)
        {
        }

        public Circle(Vector2 center, float radius, IBrush fill) : base(fill)
        {
            Center = center;
            Radius = radius;
        }

        public Vector2 Center { get; set; }

        public float Radius
        {
            get { return _radius; }
            set
            {
                // A negative radius throws. Zero is accepted but then contains no point, because
                // the test below is strict.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Radius must be positive");
                }

                _radius = value;
            }
        }

        public override Bounds LocalBounds
        {
            get { return new Bounds(Center.X - Radius, Center.Y - Radius, Center.X + Radius, Center.Y + Radius); }
        }

        public override bool ContainsLocalPoint(float x, float y)
        {
            float dx = x - Center.X;
            float dy = y - Center.Y;
            // The strict comparison excludes the boundary, unlike Arc and Ellipse.
            return dx * dx + dy * dy < Radius * Radius;
        }

        public override String ToString()
        {
            return new StringBuilder()
                .Append(GetType().Name).Append('{')
                .Append("Fill").Append('=').Append(Fill)
                .Append("Center").Append('=').Append(Center)
                .Append("Radius").Append('=').Append(Radius)
                .Append('}')
                .ToString();
        }
    }

    public sealed class Ellipse : Shape
    {
        public Ellipse(float centerX, float centerY, float radiusX, float radiusY) :
            this(new Vector2(centerX, centerY), new Vector2(radiusX, radiusY))
        {
        }

        public Ellipse(float centerX, float centerY, float radiusX, float radiusY, IBrush fill) :
            this(new Vector2(centerX, centerY), new Vector2(radiusX, radiusY), fill)
        {
        }

        public Ellipse(Vector2 center, Vector2 radius) : this(center, radius, DefaultFill)
        {
        }

        public Ellipse(Vector2 center, Vector2 radius, IBrush fill) : base(fill)
        {
            Center = center;
            Radius = radius;
        }

        public Vector2 Center { get; set; }

        public Vector2 Radius { get; set; }

        public override Bounds LocalBounds
        {
            // Radius is a half-size per axis, so the box runs from Center minus Radius to Center
            // plus Radius.
            get { return new Bounds(Center - Radius, Center + Radius); }
        }

        public override bool ContainsLocalPoint(float x, float y)
        {
            // The radius is not checked on assignment, so zero or negative axes are treated here
            // as empty, which also avoids dividing by zero.
            if (Radius.X <= 0 || Radius.Y <= 0)
            {
                return false;
            }

            Vector2 d = new Vector2(x, y) - Center;
            // Each axis offset is scaled by its own radius; e.g. radii (4, 2) and offset (2, 1)
            // give 0.25 + 0.25 = 0.5, which is inside.
            float vx = d.X * d.X / (Radius.X * Radius.X);
            float vy = d.Y * d.Y / (Radius.Y * Radius.Y);
            return vx + vy <= 1.0f;
        }

        public override String ToString()
        {
            return new StringBuilder()
                .Append(GetType().Name).Append('{')
                .Append("Fill").Append('=').Append(Fill)
                .Append("Center").Append('=').Append(Center)
                .Append("Radius").Append('=').Append(Radius)
                .Append('}')
                .ToString();
        }
    }
}
