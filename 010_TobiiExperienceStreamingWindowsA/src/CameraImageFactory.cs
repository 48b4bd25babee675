/*
 * Produces 1280x720 frames in NV12 layout for the camera streams. A frame is either a privacy
 * background loaded from an image file or a drawn spinner of twelve dots. Both paths first render
 * into a GDI+ Bitmap of that size. ConvertToNv12 then turns the Bitmap's RGB into a
 * full-resolution luma plane followed by an interleaved half-resolution chroma plane. The public
 * methods report success through their bool result and hand the frame back in an out parameter. A
 * missing or undecodable background file yields false rather than an exception.
 */
using System;
using System.Drawing;
using System.IO;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using SecondaryCameraImage = Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Tech.NETCommon.IO;
using static Tobii.Experience.Logging.Abstractions.LogExtensions;

namespace Tobii.Experience.Streaming.WindowsAdapter
{
    class CameraImageFactory : ICameraImageFactory
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Every frame built here has these dimensions, and ConvertToNv12 needs both of them to be
        /// even.
        /// </summary>
        private const int ImageWidth = 1280;
        private const int ImageHeight = 720;

        public CameraImageFactory(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Returns false when the file is missing or could not be turned into a frame; cameraData
        /// is still assigned in that case, with null Data.
        /// </summary>
        public bool CreatePrivacyBackgroundImage(string fileName, out VirtualCameraData cameraData)
        {
            var imageData = LoadPrivacyBackgroundImage(fileName);
            cameraData = new VirtualCameraData { Data = imageData, ImageWidth = ImageWidth, ImageHeight = ImageHeight };
            // The cast makes this a plain reference comparison against null.
            return (object)cameraData.Data != null;
        }

        /// <summary>
        /// Data is a new byte array filled by ConvertToNv12, so the spinner Bitmap can be disposed
        /// as soon as the conversion returns.
        /// </summary>
        public bool CreateSpinnerImage(out SecondaryCameraImage.CameraData cameraData, int spinOffset)
        {
            using (var bitmap = CreateSpinnerImage(spinOffset))
            {
                cameraData = new SecondaryCameraImage.CameraData { Data = ConvertToNv12(bitmap), Width = ImageWidth, Height = ImageHeight };
            }
            return cameraData.Data != null;
        }

        /// <summary>
        /// Returns null, with the reason written to the debug log, when the file does not exist or
        /// when decoding, stretching or converting throws.
        /// </summary>
        private UnmanagedByteArray LoadPrivacyBackgroundImage(string fileName)
        {
            if (!_fileSystem.FileExists(fileName))
            {
                return null;
            }

            using (var fileStream = _fileSystem.GetFileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    using (var stretched = StretchImage(fileStream))
                    {
                        // The NV12 bytes are passed to a new UnmanagedByteArray, and the stretched
                        // Bitmap is disposed when the using block ends.
                        return new UnmanagedByteArray(ConvertToNv12(stretched));
                    }
                }
                catch (Exception e)
                {
                    this.LogDebug("Failed to create image, reason: " + e.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Scales the whole source to exactly 1280x720 without keeping its aspect ratio, so a
        /// 640x480 picture is stretched by 2 horizontally and by 1.5 vertically. The caller owns
        /// and disposes the returned Bitmap.
        /// </summary>
        private static Bitmap StretchImage(FileStream fileStream)
        {
            using (var orgImage = new Bitmap(fileStream))
            {
                var newImage = new Bitmap(ImageWidth, ImageHeight);
                using (var graphics = Graphics.FromImage(newImage))
                using (var blackBrush = new SolidBrush(Color.Black))
                {
                    // The black fill comes first, so transparent parts of the source are drawn
                    // over opaque black.
                    graphics.FillRectangle(blackBrush, new RectangleF(0f, 0f, ImageWidth, ImageHeight));
                    graphics.DrawImage(orgImage, 0, 0, ImageWidth, ImageHeight);
                }

                return newImage;
            }
        }


        /// <summary>
        /// Draws twelve 9x9 px dots on a ring near the frame centre and shades each one by its
        /// index relative to spinOffset.
        /// </summary>
        static Bitmap CreateSpinnerImage(int spinOffset)
        {
            var unit = 3;
            // With unit 3 this gives topStart = 360 - 36 = 324 and leftStart = 640 - 36 = 604. The
            // dots' top-left corners then lie on a circle of radius 10 units (30 px) centred at
            // (634, 354).
            var topStart = 360 - 12 * unit;
            var leftStart = 640 - 12 * unit;

            var newImage = new Bitmap(ImageWidth, ImageHeight);
            var graphics = Graphics.FromImage(newImage);

            var blackBrush = new SolidBrush(Color.Black);

            graphics.FillRectangle(blackBrush, new RectangleF(0f, 0f, ImageWidth, ImageHeight));

            // Dot i gets the amount ((spinOffset + i) % 12) / 12. At spinOffset 0, dot 0 gets 0
            // and dot 11 gets 11/12. Raising spinOffset by one moves the amount-0 dot from index i
            // to index i - 1, for example to dot 11 at spinOffset 1. A negative spinOffset gives a
            // negative remainder and so a negative amount.
            var colorStep = 1f/12f;
            var size = 3*unit;

            // The dots run clockwise on screen: dot 0 on the left, dot 3 on top, dot 6 on the
            // right and dot 9 at the bottom. Factors such as 1.33975 = 10 - 10·cos 30° and 18.6603
            // = 10 + 10·cos 30° space the points 30° apart.
            FillDot(graphics, LerpColor(Color.White, Color.Black, (spinOffset % 12)*colorStep), new RectangleF(leftStart, topStart + 10*unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 1) % 12) *colorStep), new RectangleF(leftStart + 1.33975f*unit, topStart + 5*unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 2) %12) * colorStep), new RectangleF(leftStart + 5 * unit, topStart + 1.4f*unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 3) %12)* colorStep), new RectangleF(leftStart + 10*unit, topStart, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 4) %12)* colorStep), new RectangleF(leftStart + 15 * unit, topStart + 1.4f * unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 5) %12)* colorStep), new RectangleF(leftStart + 18.6603f*unit, topStart + 5*unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 6) % 12)* colorStep), new RectangleF(leftStart + 20 *unit, topStart + 10*unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 7) % 12)* colorStep), new RectangleF(leftStart + 18.7f *unit, topStart + 15 * unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 8) %12) * colorStep), new RectangleF(leftStart + 15 * unit, topStart + 18.66025f * unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 9) % 12) * colorStep), new RectangleF(leftStart + 10 * unit, topStart + 20 * unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 10) % 12) * colorStep), new RectangleF(leftStart + 5 * unit, topStart + 18.66025f * unit, size, size));
            FillDot(graphics, LerpColor(Color.White, Color.Black, ((spinOffset + 11) % 12) * colorStep), new RectangleF(leftStart + 1.4f * unit, topStart + 15 * unit, size, size));

            // The Graphics and the brush are disposed here, while the Bitmap goes back to the
            // caller, which disposes it.
            blackBrush.Dispose();
            graphics.Dispose();

            return newImage;
        }

        private static void FillDot(Graphics graphics, Color color, RectangleF rect)
        {
            using (var brush = new SolidBrush(color))
            {
                graphics.FillEllipse(brush, rect);
            }
        }

        /// <summary>
        /// Blends each ARGB channel of a and b with MathHelper.Lerp by amount and truncates the
        /// result to a byte.
        /// </summary>
        static Color LerpColor(Color a, Color b, float amount)
        {
            return Color.FromArgb(
                (byte)Tobii.Tech.NETCommon.Mathematics.MathHelper.Lerp(a.A, b.A, amount),
                (byte)Tobii.Tech.NETCommon.Mathematics.MathHelper.Lerp(a.R, b.R, amount),
                (byte)Tobii.Tech.NETCommon.Mathematics.MathHelper.Lerp(a.G, b.G, amount),
                (byte)Tobii.Tech.NETCommon.Mathematics.MathHelper.Lerp(a.B, b.B, amount)
            );
        }

        /// <summary>
        /// Needs even width and height, because each chroma sample also reads the pixels at x + 1
        /// and y + 1. The output is width*height luma bytes followed by one U,V byte pair for each
        /// 2x2 block. For 1280x720 that is 921600 + 460800 = 1382400 bytes.
        /// </summary>
        static byte[] ConvertToNv12(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            int frameSize = width * height;
            var nv12 = new byte[frameSize + (frameSize / 4) * 2];

            // Convert RGB to NV12
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Alpha is ignored; only R, G and B feed the luma.
                    Color pixelColor = bitmap.GetPixel(x, y);
                    // Y (luma) component
                    byte yValue = (byte)((30 * pixelColor.R + 59 * pixelColor.G + 11 * pixelColor.B) / 100);
                    // The integer weights 30/59/11 per hundred map white to 25500 / 100 = 255 and
                    // black to 0.
                    nv12[y * width + x] = yValue;
                }
            }

            // The chroma plane starts right after the luma plane, and each of its rows holds
            // uvWidth U,V pairs, which is width bytes.
            int uvOffset = frameSize;
            int uvWidth = width / 2;

            // U and V (chroma) components
            for (int y = 0; y < height; y += 2)
            {
                // Each step covers one 2x2 block. For example, in a 1280-wide frame the block at x
                // = 2, y = 2 writes its pair at uvOffset + (1 * 640 + 1) * 2 = uvOffset + 1282.
                for (int x = 0; x < width; x += 2)
                {
                    // Sample a 2x2 block of pixels
                    Color color00 = bitmap.GetPixel(x, y);
                    Color color01 = bitmap.GetPixel(x, y + 1);
                    Color color10 = bitmap.GetPixel(x + 1, y);
                    Color color11 = bitmap.GetPixel(x + 1, y + 1);

                    // Calculate average color for the block
                    Color avgColor = Color.FromArgb(
                        (color00.R + color01.R + color10.R + color11.R) / 4,
                        (color00.G + color01.G + color10.G + color11.G) / 4,
                        (color00.B + color01.B + color10.B + color11.B) / 4
                    );

                    // U and V components
                    int uvIndex = ((y / 2) * uvWidth + (x / 2)) * 2;
                    // The + 12800 offset centres chroma at 128, so any gray with R = G = B gives U
                    // = V = 128. The extremes stay within 0..255: pure blue gives U = 25550 / 100
                    // = 255 and V = 10760 / 100 = 107.
                    nv12[uvOffset + uvIndex] = (byte)((-17 * avgColor.R - 33 * avgColor.G + 50 * avgColor.B + 12800) / 100); // U component
                    nv12[uvOffset + uvIndex + 1] = (byte)((50 * avgColor.R - 42 * avgColor.G - 8 * avgColor.B + 12800) / 100); // V component
                }
            }

            return nv12;
        }
    }
}
