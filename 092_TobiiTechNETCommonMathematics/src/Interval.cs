namespace Tobii.Tech.NETCommon.Mathematics
{
    /// <summary>
    /// A closed range of doubles.
    /// </summary>
    public struct Interval
    {
        public double Min;
        public double Max;

        public Interval(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }
}
