/*
 * Crops a bitmap to a pixel rectangle and freezes the result, so the returned image is read-only
 * and usable from other threads.
 */
using System.Windows.Media.Imaging;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    class CroppedImageFactory : ICroppedImageFactory
    {
        public BitmapSource CreateCroppedBitmap(BitmapSource source, System.Windows.Int32Rect rect)
        {
            var cropped = new CroppedBitmap(source, rect);
            cropped.Freeze();

            return cropped;
        }
    }
}
