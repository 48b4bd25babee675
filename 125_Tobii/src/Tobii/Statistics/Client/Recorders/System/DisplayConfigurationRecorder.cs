/*
 * Records the display setup at construction and again after every system display change. It
 * records the screen count, the desktop DPI, and each screen's bounds and bits per pixel, indexed
 * by position in Screen.AllScreens. Dispose removes the handler from the static SystemEvents
 * event, which otherwise keeps this recorder alive and reporting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;


namespace Tobii.Statistics.Client.Recorders.System
{
    public class DisplayConfigurationRecorder : BaseRecorder, IDisposable
    {
        public DisplayConfigurationRecorder(IStatistics statistics, ILogger logger)
            : base(statistics, logger, "common.displays")
        {
            RecordDislpayEnvironment();
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
        }

        private void RecordDislpayEnvironment()
        {
            var screens = Screen.AllScreens;
            // A Graphics for the zero window handle gives the desktop's horizontal and vertical
            // DPI; using disposes it straight afterwards.
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                Record("count", Level.GeneralStats, screens.Length);
                Record("dpi", Level.GeneralStats, graphics.DpiX, graphics.DpiY);
            }

            for (int i = 0; i < screens.Length; ++i)
            {
                var screen = screens[i];
                Record("bounds", Level.GeneralStats, i, screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
                Record("bpp", Level.GeneralStats, i, screen.BitsPerPixel);
            }
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            // The change marker goes first, at DesktopInteraction level, so the full environment
            // recorded after it reads as the new state.
            Record("changed", Level.DesktopInteraction);
            // Register the new environment
            RecordDislpayEnvironment();
        }


        public void Dispose()
        {
            // make sure the event handler is released
            SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
        }
    }
}
