/*
 * Colours points from a bitmap. In proportional mode the point becomes fractions of the shape
 * bounds, must fall inside the brush bounds (themselves in 0..1), and is scaled onto the pixel
 * grid with rounding. In absolute mode the point must fall inside the brush bounds, and its pixel
 * is the floored offset from their minimum. A point outside the brush bounds gives Color.Empty.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class TextureBrush : SpatialBrush
    {
        private readonly Bounds _brushBounds;
        private readonly IBitmap _bitmap;

        public TextureBrush(Bounds brushBounds, bool proportional, IBitmap bitmap)
            : base(proportional)
        {
            if (proportional)
            {
                // Only proportional brushes have their bounds range-checked. Absolute bounds may
                // take any values.
                if (brushBounds.Min.X < 0 || brushBounds.Min.Y < 0
                    || brushBounds.Max.X > 1 || brushBounds.Max.Y > 1)
                {
                    throw new ArgumentException("For proportional mapping bounds must be in range [0, 1]");
                }
            }
            _brushBounds = brushBounds;
            _bitmap = bitmap;
        }

        /// <summary>
        /// Reports not opaque, since points outside the brush bounds give Color.Empty and bitmap
        /// pixels may carry alpha.
        /// </summary>
        public override bool IsOpaque => false;

        public override Color GetColor(Bounds bounds, Vector2 point)
        {
            if (IsProportional)
            {
                // proportional mapping to bitmap
                var normalizedX = Normalize(point.X, bounds.Min.X, bounds.Max.X);
                if (normalizedX < _brushBounds.Min.X || normalizedX > _brushBounds.Max.X)
                {
                    return Color.Empty;
                }
                var normalizedY = Normalize(point.Y, bounds.Min.Y, bounds.Max.Y);
                if (normalizedY < _brushBounds.Min.Y || normalizedY > _brushBounds.Max.Y)
                {
                    return Color.Empty;
                }
                // Fractions span the first to last pixel index. In a 5-pixel-wide bitmap, 0.6 maps
                // to 0.6 × 4 = 2.4, which rounds to pixel 2.
                var x = NormalizedToAbsolute(normalizedX, 0d, _bitmap.Width - 1);
                var y = NormalizedToAbsolute(normalizedY, 0d, _bitmap.Height - 1);
                return _bitmap.GetPixel((int)Math.Round(x), (int)Math.Round(y));
            }
            else
            {
                // absolute mapping to bitmap
                if (!_brushBounds.Contains(point))
                {
                    return Color.Empty;
                }
                // For example, brush minimum (10,10) and point (12.7, 10.2) read pixel (2, 0).
                var x = (int)Math.Floor(point.X - _brushBounds.Min.X);
                var y = (int)Math.Floor(point.Y - _brushBounds.Min.Y);
                return _bitmap.GetPixel(x, y);
            }
        }

        private static float Normalize(float value, float min, float max)
        {
            // Maps min to 0 and max to 1. Values outside the range go below 0 or above 1, which
            // the callers' bounds tests then reject.
            return (value - min) / (max - min);
        }

        private static double NormalizedToAbsolute(double normalized, double min, double max)
        {
            return Math.Round(min + normalized * (max - min));
        }
    }
}
