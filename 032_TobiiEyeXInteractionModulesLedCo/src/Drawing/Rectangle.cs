/*
 * A rectangle in local space, with its corner at (X,Y) and a non-negative width and height.
 * Containment is inclusive on all four edges. Scale, shear, rotation and translation from Shape
 * apply on top of it.
 */
using System;
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class Rectangle : Shape
    {
        private float _width;
        private float _height;

        /// <summary>
        /// Passes a null fill, which Shape turns into Color.Empty. A rectangle made without a brush
        /// therefore differs from Line and Polygon, which default to white.
        /// </summary>
        public Rectangle(float x, float y, float width, float height)
            : this(x, y, width, height, null)
        {
        }

        public Rectangle(float x, float y, float width, float height, IBrush fill)
            : base(fill)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width
        {
            get { return _width; }
            set
            {
                if (value < 0f)
                {
                    throw new ArgumentException("Width must be zero or greater");
                }
                _width = value;
            }
        }

        public float Height
        {
            get { return _height; }
            set
            {
                if (value < 0f)
                {
                    throw new ArgumentException("Height must be zero or greater");
                }
                _height = value;
            }
        }

        public Vector2 Location => new Vector2(X, Y);

        public Vector2 Size => new Vector2(Width, Height);

        /// <summary>
        /// Runs from the corner to the corner plus size, so a zero width or height gives a
        /// degenerate box.
        /// </summary>
        public override Bounds LocalBounds => new Bounds(Location, Location + Size);

        public override bool ContainsLocalPoint(float x, float y)
        {
            var location = Location;
            var max = location + Size;

            // Edges count as inside. With X=0 and Width=4, x=4 is inside and x=4.01 is not.
            return x >= location.X && x <= max.X && y >= location.Y && y <= max.Y;
        }

        public override string ToString()
        {
            return new StringBuilder()
                .Append(GetType().Name).Append('{')
                .Append("Fill").Append('=').Append(Fill)
                .Append("Location").Append('=').Append(Location)
                .Append("Size").Append('=').Append(Size)
                .Append('}')
                .ToString();
        }
    }
}
