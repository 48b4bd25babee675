using System.Windows;
using System.Windows.Media;

namespace Tobii.EyeX.Common.Presentation.DisplayHandling
{
    /// <summary>
    /// A rectangle in device pixels, convertible to the device-independent units of a visual.
    /// </summary>
    internal struct PixelRect
    {
        private readonly Rect _rect;

        public PixelRect(Rect rect)
        {
            _rect = rect;
        }

        public Rect ToDiuRect(Visual visual)
        {
            var dpi = VisualTreeHelper.GetDpi(visual);
            return new Rect(_rect.X / dpi.DpiScaleX, _rect.Y / dpi.DpiScaleY, _rect.Width / dpi.DpiScaleX, _rect.Height / dpi.DpiScaleY);
        }
    }
}
