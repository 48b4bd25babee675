/*
 * Gives a window's rectangle from its Left and Top and its rendered size. It also tests through
 * Win32 WindowFromPoint whether the window's own handle is the one found at a screen point.
 */
using System.Windows;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class WindowExtensions
    {
        private static readonly User32Facade _user32 = new User32();

        public static Rect ActualRect(this Window instance)
        {
            return new Rect(instance.Left, instance.Top, instance.ActualWidth, instance.ActualHeight);
        }

        public static bool IsVisibleAtScreenPoint(this Window window, Point point)
        {
            // The point is truncated to whole pixels, and only an exact handle match counts.
            var winAtPoint = _user32.WindowFromPoint(new Win32Point((int)point.X, (int)point.Y));
            var handleForWindow = new WindowInteropHelper(window).Handle;
            return winAtPoint == handleForWindow;
        }
    }
}
