using System;
using System.Windows;
using System.Windows.Media;
using Tobii.QuavaRia.Client.Win32.Win32Types;

namespace Tobii.QuavaRia.Client.Win32
{
    internal static class RegionUtils
    {
        /// <summary>
        /// The part of bounds (screen coordinates) that can be seen: what the windows above the top-level
        /// window of hwnd cover is cut away. Without a window the whole of bounds counts; a hidden window and
        /// empty bounds give an empty geometry.
        /// </summary>
        internal static Geometry GetVisibleGeometry(IntPtr hwnd, Rect bounds)
        {
            if (bounds.IsEmpty)
            {
                return Geometry.Empty;
            }

            Geometry visible = new RectangleGeometry(bounds);
            if (hwnd == IntPtr.Zero)
            {
                return visible;
            }

            var root = User32.GetAncestor(hwnd, User32.GaRoot);
            if (!User32.IsWindowVisible(root))
            {
                return Geometry.Empty;
            }

            for (var above = User32.GetWindow(root, User32.GwHwndPrev); above != IntPtr.Zero; above = User32.GetWindow(above, User32.GwHwndPrev))
            {
                var rect = default(RECT);
                if (User32.IsWindowVisible(above) && User32.GetWindowRect(above, ref rect))
                {
                    visible = Geometry.Combine(visible, new RectangleGeometry((Rect)rect), GeometryCombineMode.Exclude, null);
                }
            }

            return visible;
        }
    }
}
