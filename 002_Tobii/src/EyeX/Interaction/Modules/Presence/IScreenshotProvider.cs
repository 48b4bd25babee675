using System.Drawing;
using System.Windows.Media.Imaging;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    /// <summary>
    /// Interface for taking screenshots
    /// </summary>
    public interface IScreenshotProvider
    {

        /// <summary>
        /// Returns a WPF bitmap of the screen area within the given bounds, in System.Drawing
        /// coordinates.
        /// </summary>
        BitmapSource GetFullScreenShot(Rectangle bounds);
    }
}
