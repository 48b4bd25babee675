namespace ZalreRia.SharedComponents.DisplayAreaHandling
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The DPI of the screen named by <see cref="ScreenName"/>, read from the system each time it
    /// is asked for, so it follows DPI changes at once.
    /// </summary>
    public class RealTimeScreenDpiProvider
    {
        private const int MonitorDefaultToNearest = 2;
        private const int EffectiveDpi = 0;
        private const double DefaultDpi = 96;

        private static readonly Lazy<RealTimeScreenDpiProvider> LazyInstance = new Lazy<RealTimeScreenDpiProvider>(() => new RealTimeScreenDpiProvider());

        private RealTimeScreenDpiProvider()
        {
        }

        public static RealTimeScreenDpiProvider Instance
        {
            get { return LazyInstance.Value; }
        }

        public string ScreenName { get; set; }

        /// <summary>
        /// The effective DPI of the screen; 96 when the system does not report one.
        /// </summary>
        public double Dpi
        {
            get
            {
                var bounds = ScreenWrapper.FindScreen(ScreenName).Bounds;
                var monitor = MonitorFromPoint(new NativePoint { X = bounds.Left + bounds.Width / 2, Y = bounds.Top + bounds.Height / 2 }, MonitorDefaultToNearest);
                uint dpiX, dpiY;
                return GetDpiForMonitor(monitor, EffectiveDpi, out dpiX, out dpiY) == 0 ? dpiX : DefaultDpi;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(NativePoint point, int flags);

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr monitor, int dpiType, out uint dpiX, out uint dpiY);
    }
}
