using System;
using System.Windows;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    public static class WindowExtensions
    {
        /// <summary>
        /// One shared facade serves every extension method in this class.
        /// </summary>
        private static readonly User32Facade User32 = new User32();


        /// <summary>
        /// Read and write the raw style bits; the handle is zero until the window has been shown or
        /// its handle created.
        /// </summary>
        public static int GetExStyle(this Window instance)
        {
            return User32.GetWindowLong(instance.GetHandle(), (int)WindowLongIndexFlags.GWL_EXSTYLE);
        }

        public static void SetExStyle(this Window instance, int exStyle)
        {
            User32.SetWindowLong(instance.GetHandle(), (int)WindowLongIndexFlags.GWL_EXSTYLE, exStyle);
        }

        public static int GetStyle(this Window instance)
        {
            return User32.GetWindowLong(instance.GetHandle(), (int)WindowLongIndexFlags.GWL_STYLE);
        }

        public static void SetStyle(this Window instance, int style)
        {
            User32.SetWindowLong(instance.GetHandle(), (int)WindowLongIndexFlags.GWL_STYLE, style);
        }


        /// <summary>
        ///     Extension method which returns the window handle of a window.
        /// </summary>
        /// <param name="instance">The window to retrieve the handle from.</param>
        /// <returns>The window handle of the window.</returns>
        public static IntPtr GetHandle(this Window instance)
        {
            // A new helper each call is fine because it only reads the handle the window already
            // owns.
            var wih = new WindowInteropHelper(instance);
            return wih.Handle;
        }

        /// <summary>
        ///     Adds a hook with a user specified proc to the window's message processing,
        ///     if the window's native handle has a source.
        /// </summary>
        /// <param name="instance">The window to hook.</param>
        /// <param name="hook">the hook actioned</param>
        internal static void Subclass(this Window instance, HwndSourceHook hook)
        {
            // FromHwnd yields null when no WPF source exists yet, for example before the window is
            // shown, and then the hook is silently not added.
            var source = HwndSource.FromHwnd(instance.GetHandle());

            source?.AddHook(hook);
        }

        /// <summary>
        ///     Extension method which returns the actual bounding rectangle of a window.
        /// </summary>
        /// <param name="instance">The window to retrieve the bounds from.</param>
        /// <returns>The actual bounding rectangle of the window.</returns>
        public static Rect GetActualBoundingRect(this Window instance)
        {
            // Left and Top are in device-independent units, so on a scaled display this rectangle
            // does not equal the pixel bounds.
            return new Rect(instance.Left, instance.Top, instance.ActualWidth, instance.ActualHeight);
        }

        public static void ShowNoActivate(this Window instance)
        {
            // SW_SHOWNOACTIVATE
            User32.ShowWindow(instance.GetHandle(), 8);
        }

        /// <summary>
        /// The flag value 19 is 0x1 | 0x2 | 0x10, so position and size are kept and the window is
        /// not activated.
        /// </summary>
        public static void SetTopmostStatus(this Window instance)
        {
            // HWND_TOPMOST; SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE
            User32.SetWindowPos(instance.GetHandle(), new IntPtr(-1), 0, 0, 0, 0,
                19);
        }

        /// <summary>
        /// Sets the window style to transparent and excludes the window from the Alt-Tab list.
        /// </summary>
        /// <param name="w"></param>
        public static void SetWindowTransparentStyle(this Window w)
        {
            // Change the extended window style to include WS_EX_TRANSPARENT and WS_EX_TOOLWINDOW
            w.AddWindowStyles(0x20 | 0x80);
        }

        /// <summary>
        /// The flags are ORed into the current extended style, so bits already set are never
        /// cleared.
        /// </summary>
        public static void AddWindowStyles(this Window w, int styles)
        {
            var wndHelper = new WindowInteropHelper(w);

            var exStyle = User32.GetWindowLong(wndHelper.Handle, (int)WindowLongIndexFlags.GWL_EXSTYLE);

            // A zero result counts as failure only when the style did not change, since zero is
            // also the previous extended style a window may have had.
            if (User32.SetWindowLong(wndHelper.Handle, (int)WindowLongIndexFlags.GWL_EXSTYLE, exStyle | styles) == 0
                && User32.GetWindowLong(wndHelper.Handle, (int)WindowLongIndexFlags.GWL_EXSTYLE) != (exStyle | styles))
            {
                throw new System.ComponentModel.Win32Exception("Interop call to SetWindowLong failed");
            }
        }

        public static void BringToFront(this Window instance)
        {
            // HWND_TOP; SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE
            User32.SetWindowPos(instance.GetHandle(), new IntPtr(0), 0, 0, 0, 0, 19);
        }

        /// <summary>
        /// Show() on a hidden window may activate it, while the visible path keeps focus unchanged.
        /// </summary>
        public static void ShowOrBringToFront(this Window instance)
        {
            if (!instance.IsVisible)
            {
                instance.Show();
            }
            else
            {
                instance.BringToFront();
            }
        }
    }
}
