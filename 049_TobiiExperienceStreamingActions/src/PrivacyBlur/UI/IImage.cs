/*
 * Minimal image element contract: its visibility and the image source it displays.
 */
using System.Windows;
using System.Windows.Media;

namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    public interface IImage
    {
        Visibility Visibility { get; set; }
        ImageSource Source { get; set; }
    }
}
