using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Tobii.QuavaRia.Client.Win32.Win32Types
{
    /// <summary>
    /// The Win32 RECT: edges in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(Rect rect)
        {
            left = (int)rect.Left;
            top = (int)rect.Top;
            right = (int)rect.Right;
            bottom = (int)rect.Bottom;
        }

        public static explicit operator Rect(RECT rect)
        {
            return new Rect(rect.left, rect.top, Math.Max(0, rect.right - rect.left), Math.Max(0, rect.bottom - rect.top));
        }
    }
}
