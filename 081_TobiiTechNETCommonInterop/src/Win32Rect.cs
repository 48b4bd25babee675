namespace Tobii.Tech.NETCommon.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The native RECT struct: the right and bottom edges, not width and height, are stored.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Win32Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public static implicit operator System.Windows.Rect(Win32Rect rect)
        {
            return new System.Windows.Rect(rect.Left, rect.Top, rect.Width, rect.Height);
        }
    }
}
