using System;
using System.Drawing;

namespace Tobii.UpdateNotifier.DisplayAreaHandling
{
    /// <summary>
    /// Converts screen pixels to WPF's device independent units (1/96 inch) at the screen's DPI.
    /// </summary>
    public class DiuConverter
    {
        private const double DefaultDpi = 96;

        public double ConvertPixelToDiu(double pixel)
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return pixel * DefaultDpi / graphics.DpiX;
            }
        }
    }
}
