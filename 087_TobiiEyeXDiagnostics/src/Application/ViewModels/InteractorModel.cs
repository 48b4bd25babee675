/*
 * Turns one interactor into drawable data. Its bounds go from world space to pixels through the
 * space changer, then through the caller's normalize function. Any mask is sampled into a colored
 * bitmap. The mask's placement is kept as Offset and Size relative to the interactor's own pixel
 * rectangle, so a view can position it inside the normalized bounds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Diagnostics.Application.ViewModels
{
    public class InteractorModel
    {
        public InteractorModel(ISpaceChanger spaceChanger, IInteractor interactor, Func<Rectangle, Rectangle> normalize)
        {
            var worldRect = interactor.Bounds.ToRectangle();
            var pixelRect = spaceChanger.ToPixelSpace(worldRect);
            var normRect = normalize(pixelRect);
            Bounds = new Rect(normRect.X, normRect.Y, normRect.Width, normRect.Height);

            IsOccluder = !interactor.Behaviors.Any();
            Z = interactor.Z;
            Id = interactor.Id;

            InitializeMask(spaceChanger, interactor, pixelRect);
        }

        private void InitializeMask(ISpaceChanger spaceChanger, IInteractor interactor, Rectangle pixelRect)
        {
            var mask = interactor.Mask;
            // Without a mask, HasMask stays false, and Mask, Offset and Size keep their defaults.
            if (mask == null)
                return;

            HasMask = true;

            if (interactor.MaskBounds.HasValue)
            {
                var worldMaskRect = interactor.MaskBounds.Value;
                var interactorHeight = interactor.Bounds.ToRectangle().Height;
                // The mask's top-left Y is flipped against the interactor height before converting
                // to pixels; the mask size is converted separately.
                var worldMaskPos = new Vector2(worldMaskRect.TopLeft.X, -interactorHeight - worldMaskRect.TopLeft.Y + worldMaskRect.Height);
                var pixelMaskRect = new Rectangle(spaceChanger.ToPixelUnit(worldMaskPos), spaceChanger.ToPixel(worldMaskRect.Size));
                // Size and Offset are fractions of the interactor's pixel rectangle; for example,
                // a 50-pixel-wide mask on a 200-pixel-wide interactor gives a width of 0.25.
                Size = new Point(pixelMaskRect.Width/pixelRect.Width, pixelMaskRect.Height/pixelRect.Height);
                Offset= new Point(pixelMaskRect.X/pixelRect.Width, pixelMaskRect.Y/pixelRect.Height);
            }
            else
            {
                // Without mask bounds, the mask spans the whole interactor.
                Offset = new Point(0,0);
                Size = new Point(1,1);
            }

            // The step makes samples land on both edges of the 0–1 range: 5 columns give dx 0.25
            // and x = 0, 0.25, 0.5, 0.75, 1, while a single column samples only x = 0.
            float dx = mask.ColumnCount > 1 ? 1f/(mask.ColumnCount - 1) : 1f;
            float dy = mask.RowCount > 1 ? 1f / (mask.RowCount - 1) : 1f;
            var maskData = new uint[mask.ColumnCount * mask.RowCount];
            for (int row = 0; row < mask.RowCount; row++)
            {
                for (int col = 0; col < mask.ColumnCount; col++)
                {
                    int index = row*mask.ColumnCount + col;
                    float x = dx * col;
                    float y = dy * row;
                    
                    uint value = mask.GetData(x, y); 
                    uint maskColor = 0u;
                    // A zero value stays fully transparent; any nonzero value becomes opaque.
                    if (value > 0)
                    {
                        // Values ramp from green through yellow to red: v = 64 gives r 128, g 255;
                        // v = 200 gives r 255, g 111.
                        uint g = 0xFFu - (value > 128u ? value - 128u : 0u) * 2;
                        uint r = Math.Min(value * 2, 0xFF);
                        maskColor = 0xFF000000u | (r << 16) | (g << 8);
                    }
                    maskData[index] = maskColor;
                }
            }

            // Each uint is 0xAARRGGBB, which in little-endian memory matches the Bgra32 byte
            // order; the stride is four bytes per column.
            Mask = BitmapSource.Create(mask.ColumnCount, mask.RowCount, 96.0, 96.0, PixelFormats.Bgra32, null
                , maskData, mask.ColumnCount * 4);
        }

        public Rect Bounds { get; private set; }
        public bool IsOccluder { get; private set; }
        public bool HasMask { get; private set; }
        public double Score { get; private set; }
        public ImageSource Mask { get; private set; }
        public Point Offset { get; set; }
        public Point Size { get; set; }
        public double Z { get; private set; }
        public string Id { get; private set; }
    }
}
