namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    using System;
    using ZalreRia.SharedComponents.DisplayAreaHandling;

    /// <summary>
    /// The DPI of the screen gaze is tracked on (<see cref="ScreenToProvideFrom"/>; the primary
    /// screen when unset), read anew each time.
    /// </summary>
    public class ScreenDpiProvider
    {
        public static string ScreenToProvideFrom { get; set; }

        /// <summary>
        /// The screen's DPI, or <paramref name="defaultDpi"/> where the system cannot tell it.
        /// </summary>
        public int GetDpi(int defaultDpi)
        {
            var provider = RealTimeScreenDpiProvider.Instance;
            try
            {
                provider.ScreenName = ScreenToProvideFrom;
                return (int)provider.Dpi;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return defaultDpi;
            }
        }
    }
}
