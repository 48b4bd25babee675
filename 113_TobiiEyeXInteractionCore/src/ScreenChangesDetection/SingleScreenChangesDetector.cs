/*
 * Finds rectangles of one screen that changed since the previous call. RunDetection grabs the
 * screen as BGRA bytes shrunk by 8 and turns each pixel into one gray byte. It marks pixels whose
 * gray level moved by more than 10 since the last frame and grows the marks by one pixel in every
 * direction. It then splits the marked area into rectangles, merges rectangles that mostly fill
 * their joint bounding box and scales them back to screen coordinates. Two gray buffers swap roles
 * as previous and current frame, and the first successful grab only stores a baseline; a broken
 * grabber or any exception disposes the detector and yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers;
using Tobii.EyeX.Interaction.Core.Utils;
using Vector2 = Tobii.Tech.NETCommon.Mathematics.Vector2;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection
{
    internal class SingleScreenChangesDetector : DisposableBaseWithoutFinalizer, ISingleScreenChangesDetector
    {
        private const int MaxMergeIterationsCount = 10;
        /// <summary>
        /// Two rectangles merge when their summed area is at least this share of their bounding
        /// box's area.
        /// </summary>
        private const double MinUnionAreaPercentageToMergeRects = 0.8;
        /// <summary>
        /// Gray-level change, on a 0 to 255 scale, that must be exceeded for a pixel to count as
        /// changed.
        /// </summary>
        private const int DiffDetectionThreshold = 10;
        /// <summary>
        /// The DXGI grabber accepts only powers of two, so this must stay one.
        /// </summary>
        private const int ResizeFactor = 8;
        /// <summary>
        /// Marks changed pixels; ExploreRegion overwrites visited ones with 1 so they never equal
        /// this again.
        /// </summary>
        private const byte PixelChangedValue = 255;

        /// <summary>
        /// Rectangle in reduced-image pixels with exclusive Right and Bottom edges; a new one
        /// covers the single pixel at its corner.
        /// </summary>
        private class Region
        {
            public Region(int left, int top)
            {
                Left = left;
                Top = top;
                Height = 1;
                Width = 1;
            }

            public int Top { get; private set; }

            public int Left { get; private set; }

            public int Height { get; set; }

            public int Width { get; set; }

            public int Bottom
            {
                get
                {
                    return this.Top + this.Height;
                }
                set
                {
                    if (value < this.Top)
                    {
                        throw new InvalidOperationException("Bottom cannot be less then Top");
                    }

                    this.Height = value - this.Top;
                }
            }

            public int Right
            {
                get
                {
                    return this.Left + this.Width;
                }
                set
                {
                    if (value < this.Left)
                    {
                        throw new InvalidOperationException("Right cannot be less then Left");
                    }

                    this.Width = value - this.Left;
                }
            }

            public int Area
            {
                get
                {
                    return this.Width * this.Height;
                }
            }

            /// <summary>
            /// The initializer sets Right and Bottom after the constructor has placed Left and Top,
            /// so the setters turn them into Width and Height: a at (0,0) 2x2 and b at (3,1) 2x2
            /// give Left 0, Top 0, Right 5, Bottom 3.
            /// </summary>
            public static Region Union(Region a, Region b)
            {
                return new Region(Math.Min(a.Left, b.Left), Math.Min(a.Top, b.Top))
                {
                    Right = Math.Max(a.Right, b.Right),
                    Bottom = Math.Max(a.Bottom, b.Bottom)
                };
            }

            public override string ToString()
            {
                return "L: " + Left + " Y: " + this.Top + " W: " + this.Width + " H: " + this.Height;
            }

            /// <summary>
            /// Compares by value, which the hash sets in MergeRegions rely on; GetHashCode uses the
            /// same four fields.
            /// </summary>
            public override bool Equals(object obj)
            {
                var r = obj as Region;
                return r.Left == this.Left && r.Top == this.Top && r.Height == this.Height && r.Width == this.Width;
            }

            public override int GetHashCode()
            {
                return 31 * Left + 17 * Top + 7 * Height + 13 * Width;
            }

            /// <summary>
            /// Transforms region & resized image coords to Rectangle and screen coords
            /// </summary>
            public Rectangle ToRectangle(Vector2 offset, double scaleX, double scaleY)
            {
                // With scale 8 and offset (1920, 0), Left 10 and Width 3 become X 2000 and width
                // 24.
                return new Rectangle(offset.X + Left * scaleX, offset.Y + Top * scaleY, Width * scaleX, Height * scaleY);
            }
        }

        private readonly Rectangle _screenRectangle;
        private readonly int _bufWidth;
        private readonly int _bufHeight;
        private readonly int _bufLen;
        private readonly System.Drawing.Bitmap _resizedScreenshot;
        private readonly IScreenGrabber _screenGrabber;
        private readonly byte[] _frameDiff;
        private byte[] _prevFrame;
        private byte[] _currentFrame;

        public SingleScreenChangesDetector(IScreenGrabberFactory screenGrabberFactory, Rectangle screenRectangle)
        {
            _screenRectangle = screenRectangle;
            var screenWidth = (int)_screenRectangle.Width;
            var screenHeight = (int)_screenRectangle.Height;
            // Same rounded-up size as the grabber's reduced image, so the byte array holds exactly
            // _bufWidth * _bufHeight BGRA pixels: 1920 x 1080 gives 240 x 135.
            _bufWidth = (screenWidth - 1) / ResizeFactor + 1;
            _bufHeight = (screenHeight - 1) / ResizeFactor + 1;
            _bufLen = _bufWidth * _bufHeight;
            _screenGrabber = screenGrabberFactory.Create(_screenRectangle);
            _currentFrame = new byte[_bufLen];
            _frameDiff = new byte[_bufLen];
            _resizedScreenshot = new System.Drawing.Bitmap(_bufWidth, _bufHeight);
        }

        public Rectangle ScreenRectangle
        {
            get
            {
                return _screenRectangle;
            }
        }

        public List<Rectangle> RunDetection()
        {
            // A disposed detector reports no changes rather than null, so null is returned only on
            // the call that broke it.
            if (IsDisposed)
            {
                return new List<Rectangle>();
            }

            // Null tells the caller this detector is finished; disposing also releases the
            // grabber.
            if (_screenGrabber.IsBroken())
            {
                Dispose();
                // Change detector is broken.
                return null;
            }

            try
            {
                // False means no new frame arrived, which is reported as no change.
                if (!TakeScreenshot())
                {
                    return new List<Rectangle>();
                }
                return ProcessFrame(_screenGrabber.ScreenSnapshotBytes);
            }
            catch (Exception)
            {
                Dispose();
                return null;
            }
        }

        protected override void DisposeManagedResources()
        {
            _resizedScreenshot.Dispose();
            _screenGrabber.Dispose();
            base.DisposeManagedResources();
        }

        private bool TakeScreenshot()
        {
            // It is faster to take the image as a byte array rather than a Bitmap.
            return _screenGrabber.GrabScreen(GrabType.BytesBGRA, ResizeFactor);
        }

        private List<Rectangle> ProcessFrame(byte[] imageBytes)
        {
            // The first frame has nothing to compare against, so it only becomes the baseline.
            if (_prevFrame == null)
            {
                _prevFrame = new byte[_bufLen];
                PreprocessInputImage(imageBytes, _prevFrame);
                return new List<Rectangle>();
            }

            PreprocessInputImage(imageBytes, _currentFrame);
            CalculateDiffFrame(_currentFrame, _prevFrame, _frameDiff);

            // Store current image to previous
            var tempFrame = _prevFrame;
            // After the swap, _prevFrame holds this frame for the next call, and the buffer left
            // in _currentFrame is free to receive the dilated diff, since the next
            // PreprocessInputImage overwrites it anyway.
            _prevFrame = _currentFrame;
            _currentFrame = tempFrame;

            var dilatedFrameDiff = _currentFrame;
            DilatateFrame(_frameDiff, dilatedFrameDiff, _bufWidth, _bufHeight);

            var regions = ExploreRegions(dilatedFrameDiff);
            regions = MergeRegions(regions);
            // Screen pixels per reduced pixel; 1920 / 240 gives 8.
            var scaleX = _screenRectangle.Width / _bufWidth;
            var scaleY = _screenRectangle.Height / _bufHeight;

            return regions.Select(t => t.ToRectangle(_screenRectangle.TopLeft, scaleX, scaleY)).ToList();
        }

        private void PreprocessInputImage(byte[] imageBytes, byte[] buf)
        {
            var bufIndex = 0;
            var frameIndex = 0;

            // Reads the bytes as consecutive rows of _bufWidth pixels with no padding, so the
            // grabber's rows must be packed exactly that wide.
            for (var i = 0; i < _bufHeight; i++)
            {
                // The three weights sum to 1.0, so the gray value stays within 0 to 255 and the
                // cast cannot wrap.
                for (var j = 0; j < _bufWidth; j++)
                {
                    // BGRA is the way the pixels are provided in the byte array
                    buf[bufIndex++] = (byte)(0.212500f * imageBytes[frameIndex + 0] + // B
                                              0.715400f * imageBytes[frameIndex + 1] + // G
                                              0.072100f * imageBytes[frameIndex + 2]); // R
                    frameIndex += 4; // Skip alpha
                }
            }
        }

        /// <summary>
        /// Raster scan: each changed pixel not yet covered starts a new region, and ExploreRegion
        /// marks what it covers so it is not picked again.
        /// </summary>
        private List<Region> ExploreRegions(byte[] buf)
        {
            var regions = new List<Region>();
            for (var y = 0; y < _bufHeight; y++)
            {
                for (var x = 0; x < _bufWidth; x++)
                {
                    var index = y * _bufWidth + x;
                    if (buf[index] == PixelChangedValue)
                    {
                        var r = new Region(x, y);
                        ExploreRegion(r, buf, _bufWidth, _bufHeight);
                        regions.Add(r);
                    }
                }
            }
            return regions;
        }

        /// <summary>
        /// Grows a rectangle whose every pixel is changed: first right along the top row, then down
        /// row by row, shrinking the width to the run of changed pixels starting at the left
        /// column. Rows with runs of 5, then 3, then an unchanged left pixel give 3 wide by 2 tall;
        /// the last two pixels of the first row stay 255 and start their own region later in the
        /// scan.
        /// </summary>
        private void ExploreRegion(Region rect, byte[] image, int imageWidth, int imageHeight)
        {
            var i = rect.Left + 1;
            for (; i < imageWidth && image[rect.Top * imageWidth + i] == PixelChangedValue; i++)
            {
            }

            rect.Width = i - rect.Left;
            // Stops at the bottom edge or at the first row whose left pixel is unchanged; here the
            // width can only shrink.
            while (rect.Top + rect.Height < imageHeight && image[imageWidth * (rect.Top + rect.Height) + rect.Left] == PixelChangedValue)
            {
                i = rect.Left + 1;
                for (; i < rect.Left + rect.Width && image[(rect.Top + rect.Height) * imageWidth + i] == PixelChangedValue; i++)
                {
                }

                rect.Width = i - rect.Left;
                rect.Height++;
            }

            for (var k = rect.Left; k < rect.Left + rect.Width; ++k)
            {
                for (var l = rect.Top; l < rect.Top + rect.Height; ++l)
                {
                    image[l * imageWidth + k] = 0x1; // We cannot zero image because we are working on it
                }
            }
        }

        /// <summary>
        /// Up to 10 passes. In each, every unused region is paired with the first later unused
        /// region whose union qualifies, and both are replaced by the union, which may merge again
        /// in the next pass. A pass with no merge ends the loop early.
        /// </summary>
        private List<Region> MergeRegions(List<Region> regions)
        {
            int mergeIterationCount = 0;
            var newRegions = new HashSet<Region>();
            var regionsUsed = new HashSet<Region>();

            while (mergeIterationCount++ < MaxMergeIterationsCount)
            {
                newRegions.Clear();
                regionsUsed.Clear();
                for (var i = 0; i < regions.Count - 1; i++)
                {
                    if (regionsUsed.Contains(regions[i]))
                    {
                        continue;
                    }

                    for (var j = i + 1; j < regions.Count; j++)
                    {
                        if (regionsUsed.Contains(regions[j]))
                        {
                            continue;
                        }

                        var u = Region.Union(regions[i], regions[j]);

                        // 10x10 boxes at x 0 and x 15 give a 25x10 union: 250 * 0.8 = 200 <= 200,
                        // so they merge. At x 20 the union is 300: 240 > 200, so they stay apart.
                        // Overlap is counted twice in the sum, so overlapping boxes merge more
                        // readily.
                        if (u.Area * MinUnionAreaPercentageToMergeRects <= regions[i].Area + regions[j].Area)
                        {
                            newRegions.Add(u);
                            regionsUsed.Add(regions[i]);
                            regionsUsed.Add(regions[j]);
                            break;
                        }
                    }
                }

                if (newRegions.Count == 0)
                {
                    break;
                }

                // The sets compare by value, so each removal takes out the first list entry equal
                // to a used region.
                regionsUsed.ToList().ForEach(t => regions.Remove(t));
                regions.AddRange(newRegions);
            }

            return regions;
        }

        private void CalculateDiffFrame(byte[] first, byte[] second, byte[] frameDiff)
        {
            for (var i = 0; i < _bufLen; i++)
            {
                var diff = Math.Abs(first[i] - second[i]);
                // Gray 100 against 111 differs by 11 and is marked 255; against 110 it is not.
                frameDiff[i] = diff > DiffDetectionThreshold ? PixelChangedValue : (byte)0;
            }
        }

        /// <summary>
        /// 3x3 dilation: a pixel becomes 255 when it or any in-bounds neighbour among the eight is
        /// marked, closing one-pixel gaps between changes. Writing to a separate dest keeps new
        /// marks from spreading further in the same pass, and the int sum peaks at 9 * 255 = 2295.
        /// </summary>
        private void DilatateFrame(byte[] src, byte[] dest, int fW, int fH)
        {
            for (var i = 0; i < fH; i++)
            {
                for (var j = 0; j < fW; j++)
                {
                    var index = i * fW + j;

                    int c = src[index]; // We divide by PixelChangedValue if we need more precise data
                    if (j > 0) // Left
                    {
                        c += src[index - 1]; // We divide by PixelChangedValue if we need more precise data
                        if (i > 0) // Top left
                        {
                            c += src[index - fW - 1]; // We divide by PixelChangedValue if we need more precise data
                        }

                        if (i < fH - 1) // Bottom left
                        {
                            c += src[index + fW - 1]; // We divide by PixelChangedValue if we need more precise data
                        }
                    }

                    if (j < fW - 1) // Right
                    {
                        c += src[index + 1]; // We divide by PixelChangedValue if we need more precise data
                        if (i > 0) // Top right
                        {
                            c += src[index - fW + 1]; // We divide by PixelChangedValue if we need more precise data
                        }

                        if (i < fH - 1) // Bottom right
                        {
                            c += src[index + fW + 1]; // We divide by PixelChangedValue if we need more precise data
                        }
                    }

                    if (i > 0) // Top
                    {
                        c += src[index - fW]; // We divide by PixelChangedValue if we need more precise data
                    }

                    if (i < fH - 1) // Bottom
                    {
                        c += src[index + fW]; // We divide by PixelChangedValue if we need more precise data
                    }

                    dest[index] = (byte)(c == 0 ? 0 : PixelChangedValue);
                }
            }
        }
    }
}
