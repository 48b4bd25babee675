using System.Runtime.InteropServices;
using System.Windows;

namespace Tobii.QuavaRia.Client.Win32.Win32Types
{
    /// <summary>
    /// The Win32 POINT, in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;

        public POINT(Point point)
        {
            x = (int)point.X;
            y = (int)point.Y;
        }
    }
}
