namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    /// <summary>
    /// Converts between pixel and display independent units (as defined by WPF).
    /// </summary>
    public class DiuConverter : IDiuConverter
    {
        private const int DefaultDpi = 96;
        private readonly ScreenDpiProvider _dpiProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiuConverter"/> class.
        /// </summary>
        public DiuConverter()
            : this(new ScreenDpiProvider())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiuConverter"/> class.
        /// </summary>
        /// <param name="dpiProvider">The DPI provider.</param>
        public DiuConverter(ScreenDpiProvider dpiProvider)
        {
            _dpiProvider = dpiProvider;
        }

        /// <summary>
        /// Converts a pixel value into device independent units.
        /// </summary>
        /// <param name="pixel">The pixel value to convert.</param>
        /// <returns>The value in device independent units.</returns>
        public double ConvertPixelToDiu(double pixel)
        {
            // The factor is read again on every call, so a change in screen DPI shows up in the
            // next conversion.
            return pixel * GetScreenDpiScaleFactor();
        }

        /// <summary>
        /// Converts a device independent unit (DIU) value into a value in pixels.
        /// </summary>
        /// <param name="diu">The value in device independent units.</param>
        /// <returns>The pixel value.</returns>
        public double ConvertDiuToPixel(double diu)
        {
            // Inverse of ConvertPixelToDiu. At 144 DPI, 200 DIU become 200 / 0.667 = 300 pixels.
            return diu / GetScreenDpiScaleFactor();
        }

        // WPF is always working with 96 DPI as a basis, so we need to know the scaling relative to the current screen DPI
        private double GetScreenDpiScaleFactor()
        {
            // Passing DefaultDpi to GetDpi lets the provider fall back to 96, which gives a factor
            // of 1. At 144 DPI the factor is 96 / 144 = 0.667, so 300 pixels become 200 DIU.
            return (double)DefaultDpi / _dpiProvider.GetDpi(DefaultDpi);
        }
    }
}
