using System;
using System.Runtime.InteropServices;
using Tobii.Experience.Streaming.Domain.Actions;

namespace Tobii.Experience.Streaming.Actions.ImageModifications
{
    /// <summary>
    /// ImageModification
    /// </summary>
    /// <seealso cref="Tobii.Experience.Streaming.Domain.Actions.IImageModification" />
    public class ImageModification : IImageModification
    {
        [DllImport("TobiiEyeXNv12Utils.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true)]
        private static extern int nv12ZoomIn(IntPtr imageBytes, int imageWidth, int imageHeight, int targetLeft, int targetTop, int targetWidth, int targetHeight, float zoomFactor);

        [DllImport("TobiiEyeXNv12Utils.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true)]
        private static extern int nv12LowerIntensity(IntPtr imageBytes, int width, int height, float loweringFactor, int intensityMode);

        [DllImport("TobiiEyeXNv12Utils.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true)]
        private static extern int nv12FadeImage(IntPtr fromImageBytes, IntPtr toImageBytes, int width, int height, float fadeFactor);

        [DllImport("TobiiEyeXNv12Utils.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true)]
        private static extern int nv12ScaleImage(IntPtr srcImageBytes, int srcWidth, int srcHeight, IntPtr dstImageBytes, int dstWidth, int dstHeight);

        [DllImport(
            "TobiiEyeXNv12Utils.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            PreserveSig = true)]
        private static extern int rgbDisplaceImage(IntPtr imageBytes, int width, int height, int chunkSizeX, int chunkSizeY);

        /// <summary>
        /// Lowers the intensity of a nv12 coded image.
        /// </summary>
        /// <param name="imageBytes">The image bytes.</param>
        /// <param name="loweringFactor">The amount to lower intensity.</param>
        /// <param name="alsoFadeTowardsBlack">The mode.</param>
        /// <returns>
        /// true on success, otherwise false.
        /// </returns>
        public bool LowerIntensity(IntPtr imageBytes, int imageWidth, int imageHeight, float loweringFactor, bool alsoFadeTowardsBlack)
        {
            const int LowerInBounds = 0;
            const int LowerOutsideBounds = 1;

            // A true value for alsoFadeTowardsBlack selects mode 0 and a false value selects mode
            // 1; the native call receives only this integer.
            var intensityMode = alsoFadeTowardsBlack == true ? LowerInBounds : LowerOutsideBounds;

            var result = nv12LowerIntensity(imageBytes, imageWidth, imageHeight, loweringFactor, intensityMode);

            // The native functions return 0 on success; every wrapper in this class maps any other
            // value to false.
            return result == 0;
        }

        /// <summary>
        /// Zooms into an image by cropping the image and then zooming into the corners.
        /// </summary>
        /// <param name="imageBytes">The image bytes.</param>
        /// <param name="targetLeft">The top left corner of where to crop.</param>
        /// <param name="targetTop">The top left y-position to crop.</param>
        /// <param name="targetWidth">The width of the cropped image.</param>
        /// <param name="targetHeight">The height of the cropped image.</param>
        /// <param name="zoomFactor">The zoom factor.</param>
        /// <returns>
        /// true on success, otherwise false.
        /// </returns>
        public bool ZoomIn(IntPtr imageBytes, int imageWidth, int imageHeight, int targetLeft, int targetTop, int targetWidth, int targetHeight, float zoomFactor)
        {
            // Shifts the crop window back inside the image instead of shrinking it. For example,
            // with an image width of 640, left 600 and width 100, left becomes 540.
            if (targetLeft + targetWidth > imageWidth)
            {
                targetLeft = imageWidth - targetWidth;
            }

            if (targetTop + targetHeight > imageHeight)
            {
                targetTop = imageHeight - targetHeight;
            }

            // Applied after the shift, so a target wider than the image starts at 0 but keeps its
            // full width.
            if (targetLeft < 0)
            {
                targetLeft = 0;
            }

            if (targetTop < 0)
            {
                targetTop = 0;
            }

            var result = nv12ZoomIn(imageBytes, imageWidth, imageHeight, targetLeft, targetTop, targetWidth, targetHeight, zoomFactor);

            return result == 0;
        }

        /// <summary>
        /// Creates a blended image between two images.
        /// </summary>
        /// <param name="fromImageBytes">From image.</param>
        /// <param name="toImageBytes">To image</param>
        /// <param name="fadeFactor">Determines the blending where fading = 0.0f results in image A
        /// and fading = 1.0f results in image B.</param>
        /// <returns>true on success, otherwise false.</returns>
        public bool FadeBetweenImages(IntPtr fromImageBytes, IntPtr toImageBytes, int imageWidth, int imageHeight,
            float fadeFactor)
        {
            // No size check is made here; both buffers are passed straight to the native call with
            // the same width and height.
            var result = nv12FadeImage(fromImageBytes, toImageBytes, imageWidth, imageHeight, fadeFactor);

            return result == 0;
        }

        /// <summary>
        /// Scales an image.
        /// </summary>
        /// <param name="sourceImageBytes">Source image.</param>
        /// <param name="destinationImageBytes">Destination image.</param>
        /// <returns>true on success, otherwise false.</returns>
        public bool ScaleImage(
            IntPtr sourceImageBytes,
            int srcImageWidth,
            int srcImageHeight,
            IntPtr destinationImageBytes,
            int dstImageWidth,
            int dstImageHeight)
        {
            var result = nv12ScaleImage(sourceImageBytes, srcImageWidth, srcImageHeight, destinationImageBytes, dstImageWidth, dstImageHeight);

            return result == 0;
        }

        /// <summary>
        /// Rgbs the displace image.
        /// </summary>
        /// <param name="imageBytes">The source image.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <param name="chunkSizeX">The chunk size x.</param>
        /// <param name="chunkSizeY">The chunk size y.</param>
        /// <returns>true on success, otherwise false.</returns>
        public bool RGBDisplaceImage(IntPtr imageBytes, int imageWidth, int imageHeight, int chunkSizeX, int chunkSizeY)
        {
            var result = rgbDisplaceImage(imageBytes, imageWidth, imageHeight, chunkSizeX, chunkSizeY);

            return result == 0;
        }
    }




}
