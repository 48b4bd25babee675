namespace Briteza.Overlays.Core.Models.Types
{
    /// <summary>
    /// An area given by its top-left corner and its size.
    /// </summary>
    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rectangle(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString() => $"{X}, {Y}, {Width} x {Height}";
    }
}
