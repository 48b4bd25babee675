/*
 * Records the screen layout under common.displays at construction, and again each time Windows
 * reports a display settings change until disposed.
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

        void RecordDislpayEnvironment()
        {
            var screens = Screen.AllScreens;
            // A Graphics for a null window handle covers the whole desktop, which gives the system
            // DPI; using releases its device context.
            using (var g = Graphics.FromHwnd(IntPtr.Zero))
            {
                Record("count", Level.GENERAL, screens.Length);
                Record("dpi", Level.GENERAL, g.DpiX, g.DpiY);
            }
            for (var i = 0; i < screens.Length; i++)
            {
                var s = screens[i];
                // Each screen is recorded with its index into AllScreens, so bounds and bpp for
                // one monitor share the same index.
                Record("bounds", Level.GENERAL, i, s.Bounds.X, s.Bounds.Y, s.Bounds.Width, s.Bounds.Height);
                Record("bpp", Level.GENERAL, i, s.BitsPerPixel);
            }
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            // A WARNING-level marker comes before the fresh snapshot, so later recordings can be
            // told apart from the initial one.
            Record("changed", Level.WARNING);
            RecordDislpayEnvironment();
        }

        public void Dispose()
        {
            // SystemEvents is static and keeps this handler, and with it this recorder, until the
            // handler is removed here.
            SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
        }
    }
}
