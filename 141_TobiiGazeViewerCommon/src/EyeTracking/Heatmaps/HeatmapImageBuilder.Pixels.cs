namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
    using System.Windows.Media.Imaging;

    public partial class HeatmapImageBuilder
    {
        /// <summary>
        /// Writes one pixel into the locked bitmap's back buffer (blue, green, red, alpha bytes).
        /// </summary>
        private static unsafe void PutPixel(WriteableBitmap bitmap, int x, int y, byte red, byte green, byte blue, byte alpha)
        {
            var pixel = (byte*)bitmap.BackBuffer + y * bitmap.BackBufferStride + x * BytesPerPixel;
            pixel[0] = blue;
            pixel[1] = green;
            pixel[2] = red;
            pixel[3] = alpha;
        }
    }
}
