/*
 * Presents an image and a rectangle as one IImage: visibility is set on both together but read
 * back from the image only, and the source reaches the image alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    /// <summary>
    /// Controls setting source and visibility for both rectangle and image
    /// </summary>
    internal class DesktopImageWrapper : IImage
    {
        private readonly Image _image;
        private readonly Rectangle _rectangle;

        public DesktopImageWrapper(Image image, Rectangle rectangle)
        {
            _image = image;
            _rectangle = rectangle;
        }

        public Visibility Visibility
        {
            get => _image.Visibility;
            // Assigns the image first, then the rectangle, the same value.
            set => _rectangle.Visibility = _image.Visibility = value;
        }

        public ImageSource Source
        {
            get => _image.Source;
            set => _image.Source = value;
        }
    }
}
