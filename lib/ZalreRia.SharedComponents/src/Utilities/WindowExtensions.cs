namespace ZalreRia.SharedComponents.Utilities
{
    using System.Windows;
    using System.Windows.Interop;

    public static class WindowExtensions
    {
        /// <summary>
        /// Raises the window above all non-topmost windows without activating it.
        /// </summary>
        public static void BringToTop(this Window window)
        {
            NativeMethods.SetWindowPos(new WindowInteropHelper(window).Handle, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
        }

        /// <summary>
        /// Returns the window to the normal (non-topmost) z-order.
        /// </summary>
        public static void BringBack(this Window window)
        {
            NativeMethods.SetWindowPos(new WindowInteropHelper(window).Handle, NativeMethods.HWND_NOTOPMOST, 0, 0, 0, 0, NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
        }
    }
}
