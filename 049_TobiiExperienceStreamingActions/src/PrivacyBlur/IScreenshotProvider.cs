/*
 * Captures the screen inside the given bounds as a WPF bitmap source.
 */
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;

namespace Tobii.Experience.Streaming.Actions.PrivacyBlur
{
    interface IScreenshotProvider
    {
        BitmapSource GetFullScreenShot(Rectangle bounds);
    }
}
