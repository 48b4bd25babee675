/*
 * Window base class that, once loaded, finds its owner window and makes that owner topmost without
 * moving, resizing or activating it.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Tobii.GazeViewer.BlendViews.Blend
{
    public class TopmostWindow : Window
    {
        // SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE
        private const uint TopmostFlags = 19;

        public TopmostWindow()
        {
            Loaded += TopmostWindowOnLoaded;
        }

        private void TopmostWindowOnLoaded(object sender, RoutedEventArgs e)
        {
            IntPtr desktopWindow = NativeMethods.GetWindow(new WindowInteropHelper(this).Handle, NativeMethods.GW_OWNER);
            // A window with no owner gets a zero handle and is left alone.
            if (desktopWindow != IntPtr.Zero)
                NativeMethods.SetWindowPos(desktopWindow, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, TopmostFlags);
        }
    }
}
