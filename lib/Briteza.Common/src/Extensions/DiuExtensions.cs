using System;
using System.Drawing;

namespace Briteza.Common.Extensions
{
    public static class DiuExtensions
    {
        private const double DiuDpi = 96d;

        /// <summary>The system's pixels-to-DIU factor (96 / DPI), read once.</summary>
        private static readonly Lazy<double> PixelToDiuFactor = new(() =>
        {
            using var graphics = Graphics.FromHwnd(IntPtr.Zero);
            return DiuDpi / graphics.DpiX;
        });

        /// <summary>Converts pixels to device-independent units (1/96 inch), e.g. 1080 px at 144 DPI is 720.</summary>
        public static double ToDiu(this double pixels) => pixels * PixelToDiuFactor.Value;
    }
}
