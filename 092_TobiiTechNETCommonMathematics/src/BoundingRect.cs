namespace Tobii.Tech.NETCommon.Mathematics
{
    /// <summary>
    /// A rectangle given by its smallest and largest corner. Left/Top are the Min side and
    /// Right/Bottom the Max side, whichever way the Y axis points.
    /// </summary>
    public struct BoundingRect
    {
        public Vector2 Min;
        public Vector2 Max;

        public BoundingRect(double minX, double minY, double maxX, double maxY)
        {
            Min = new Vector2(minX, minY);
            Max = new Vector2(maxX, maxY);
        }

        public double Left => Min.X;

        public double Top => Min.Y;

        public double Right => Max.X;

        public double Bottom => Max.Y;

        public double Width => Max.X - Min.X;

        public double Height => Max.Y - Min.Y;

        public Vector2 Center => (Min + Max) / 2;
    }
}
