/*
 * Produces a bitmap cropped to the given pixel rectangle of a source bitmap.
 */
using System.Windows.Media.Imaging;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    internal interface ICroppedImageFactory
    {
        BitmapSource CreateCroppedBitmap(BitmapSource source, System.Windows.Int32Rect rect);
    }
}
