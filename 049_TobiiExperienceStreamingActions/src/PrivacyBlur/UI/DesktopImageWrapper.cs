/*
 * Exposes a desktop screenshot image and its background rectangle as one IImage, so both can be
 * shown or hidden together.
 */
namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    using Tobii.Tech.NETCommon.Interop;
    using System.Drawing;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;

    internal class DesktopImageWrapper : IImage
    {
        private readonly System.Windows.Controls.Image _image;
        private readonly System.Windows.Shapes.Rectangle _rectangle;

        public DesktopImageWrapper(System.Windows.Controls.Image image, System.Windows.Shapes.Rectangle rectangle)
        {
            _image = image;
            _rectangle = rectangle;
        }

        public Visibility Visibility
        {
            get => _image.Visibility;
            // Setting shows or hides the image and the rectangle together, but reading reports
            // only the image's visibility.
            set => _rectangle.Visibility = _image.Visibility = value;
        }

        public System.Windows.Media.ImageSource Source
        {
            get => _image.Source;
            set => _image.Source = value;
        }
    }
}
