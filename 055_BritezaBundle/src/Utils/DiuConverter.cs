/*
 * Converts pixels to device-independent units by multiplying by the 96 dpi baseline divided by the
 * virtual-screen dpi that ScreenDpiProvider reports.
 */
namespace Briteza.Bundle.Utils
{
    public class DiuConverter
    {
        private const int DefaultDpi = 96;
        private readonly ScreenDpiProvider _dpiProvider;

        public DiuConverter()
        {
            _dpiProvider = ScreenDpiProvider.Instance;
        }

        public double ConvertPixelToDiu(double pixel)
        {
            return pixel * GetVirtualScreenDpiScaleFactor();
        }

        private double GetVirtualScreenDpiScaleFactor()
        {
            return DefaultDpi / _dpiProvider.GetVirtualScreenDpi(DefaultDpi);
        }
    }
}
