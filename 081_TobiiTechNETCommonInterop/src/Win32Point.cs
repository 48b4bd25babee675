namespace Tobii.Tech.NETCommon.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The native POINT struct, in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Point
    {
        public int X;
        public int Y;

        public Win32Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Coordinates are truncated to whole pixels.
        /// </summary>
        public Win32Point(System.Windows.Point point) : this((int)point.X, (int)point.Y)
        {
        }

        public static implicit operator System.Windows.Point(Win32Point point)
        {
            return new System.Windows.Point(point.X, point.Y);
        }
    }
}
