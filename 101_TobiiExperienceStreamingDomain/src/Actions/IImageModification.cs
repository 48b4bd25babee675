/*
 * Pixel operations on raw image buffers passed as unmanaged pointers; each returns a bool for
 * success.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IImageModification
    {
        /// <summary>
        /// The buffer is known only by its pointer and its width and height, so the caller must
        /// keep the memory valid and large enough for the whole call.
        /// </summary>
        bool ZoomIn(IntPtr imageBytes,
                    int imageWidth,
                    int imageHeight,
                    int targetLeft,
                    int targetTop,
                    int targetWidth,
                    int targetHeight,
                    float zoomFactor);
        bool LowerIntensity(IntPtr imageBytes, 
                            int imageWidth, 
                            int imageHeight, 
                            float loweringFactor,
                            bool alsoFadeTowardsBlack);
        /// <summary>
        /// Blends two images that share one width and height, so both buffers must have the same
        /// dimensions.
        /// </summary>
        bool FadeBetweenImages(IntPtr fromImageBytes,
                               IntPtr toImageBytes,
                               int imageWidth,
                               int imageHeight,
                               float fadeFactor);
        /// <summary>
        /// Source and destination have separate dimensions, so this method resizes from one buffer
        /// into another.
        /// </summary>
        bool ScaleImage(IntPtr sourceImageBytes, 
                        int srcImageWidth,
                        int srcImageHeight,
                        IntPtr destinationImageBytes, 
                        int dstImageWidth,
                        int dstImageHeight);
        /// <summary>
        /// The two chunk sizes set the block dimensions along X and Y.
        /// </summary>
        bool RGBDisplaceImage(IntPtr imageBytes, int imageWidth, int imageHeight, int chunkSizeX, int chunkSizeY);
    }
}
