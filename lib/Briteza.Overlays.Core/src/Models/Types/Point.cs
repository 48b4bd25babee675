namespace Briteza.Overlays.Core.Models.Types
{
    /// <summary>
    /// A position; in overlay files relative to the screen (0 to 1 on each axis, top-left is 0, 0).
    /// </summary>
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString() => $"{X}, {Y}";
    }
}
