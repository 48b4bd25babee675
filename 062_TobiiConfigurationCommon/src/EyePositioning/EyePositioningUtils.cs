/*
 * Turns a tracked eye's normalized position and eye size into the fill color used to draw that
 * eye. EyeSizeToEyeColor first picks a gray level from the size, and DarkenEyeColor then sets the
 * alpha from how close the position is to an edge of the box. AdjustPointToBounderies is an
 * extension that clamps a point into the unit square, and the calculator applies it to
 * extrapolated eye points.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Tobii.Configuration.Common.EyePositioning
{
    public static class EyePositioningUtils
    {
        /// <summary>
        /// Opaque gray (50, 50, 50), the darkest shade used here; the limit sizes map to it.
        /// </summary>
        private static Color GetVeryDarkGrayColor()
        {
            return new Color
            {
                R = 50,
                G = 50,
                B = 50,
                A = 255
            };
        }

        public static Color EyeSizeToEyeColor(Point? eyePosition, int eyeSize)
        {
            var eyeColor = GetVeryDarkGrayColor();

            // Sizes 0 (the reset value), 25 and 100 give dark gray and 50 gives white; other sizes
            // are graded linearly between these.
            switch (eyeSize)
            {
                case 0:
                case EyesPositioningParametersCalculator.BigEyeSize:
                case EyesPositioningParametersCalculator.SmallEyeSize:
                    eyeColor = GetVeryDarkGrayColor();
                    break;
                case EyesPositioningParametersCalculator.DefaultEyeSize:
                    eyeColor = Colors.White;
                    break;
                default:
                    if (eyeSize < EyesPositioningParametersCalculator.DefaultEyeSize)
                    {
                        // Line through (25, 50) and (50, 255): the slope is 205 / 25 = 8.2 and the
                        // offset 255 - 410 = -155, so size 30 gives 30 * 8.2 - 155 = 91.
                        const int minSmallEyesSize = EyesPositioningParametersCalculator.SmallEyeSize;
                        const int smallInterval = EyesPositioningParametersCalculator.DefaultEyeSize - minSmallEyesSize;
                        const double smallIntervalMultiplier = (255 - 50) / (double) smallInterval;
                        var smallOffset = 255 - smallIntervalMultiplier * EyesPositioningParametersCalculator.DefaultEyeSize;
                        var eyeComponent = (byte) (eyeSize * smallIntervalMultiplier + smallOffset);
                        eyeColor = Color.FromRgb(eyeComponent, eyeComponent, eyeComponent);
                    }
                    else if (eyeSize > EyesPositioningParametersCalculator.DefaultEyeSize)
                    {
                        // Here the interval is negative (50 - 100), so the slope is -4.1 and the
                        // offset 460: size 75 gives 152.5, cast to 152, and size 100 reaches 50.
                        const int maxBigEyesSize = EyesPositioningParametersCalculator.BigEyeSize;
                        const int bigInterval = EyesPositioningParametersCalculator.DefaultEyeSize - maxBigEyesSize;
                        const double bigIntervalMultiplier = (255 - 50) / (double) bigInterval;
                        var bigOffset = 255 - bigIntervalMultiplier * EyesPositioningParametersCalculator.DefaultEyeSize;
                        var eyeComponent = (byte) (eyeSize * bigIntervalMultiplier + bigOffset);
                        eyeColor = Color.FromRgb(eyeComponent, eyeComponent, eyeComponent);
                    }

                    break;
            }

            return DarkenEyeColor(eyePosition, eyeColor);
        }

        /// <summary>
        /// Only the alpha channel changes: the eye fades out as it nears an edge, and it is fully
        /// transparent when there is no position.
        /// </summary>
        private static Color DarkenEyeColor(Point? eyePosition, Color eyeColor)
        {
            const double outerCircleBoarder = 0.2;
            const double fullAlphaCode = 255;
            double alphaCode;
            double minLengthToEdge;
            if (eyePosition.HasValue)
            {
                var xPos = eyePosition.Value.X;
                // X is stretched so the middle band 0.1..0.9 maps onto 0..1 (for example, 0.3
                // becomes 0.25); Y is used as is.
                if (xPos < .1)
                    xPos = 0;
                else if (xPos > .9)
                    xPos = 1;
                else
                    xPos = (xPos - .1) / (.8);

                minLengthToEdge = Math.Min(Math.Min(xPos, 1 - xPos), Math.Min(eyePosition.Value.Y, 1 - eyePosition.Value.Y));
            }
            else
            {
                minLengthToEdge = double.MaxValue;
            }

            // A missing position (MaxValue), or one on or past an edge, gives alphaCode 255 and
            // therefore A = 0. Within 0.2 of an edge the alpha ramps: a distance of 0.05 gives
            // alphaCode 191.25 and A = 63. From 0.2 inward, A is 255.
            if (minLengthToEdge <= 0d || minLengthToEdge >= 1d)
                alphaCode = fullAlphaCode;
            else
                alphaCode = minLengthToEdge < outerCircleBoarder ? (outerCircleBoarder - minLengthToEdge) / outerCircleBoarder * fullAlphaCode : 0;

            eyeColor.A = (byte) (fullAlphaCode - alphaCode);
            return eyeColor;
        }

        public static Point AdjustPointToBounderies(this Point p, double minX, double maxX, double minY, double maxY)
        {
            // Points already inside the given bounds come back unchanged; otherwise each
            // coordinate is clamped into 0..1 on its own, so (1.3, -0.2) becomes (1, 0).
            if (p.X <= maxX && p.Y <= maxY && p.X >= minX && p.Y >= minY)
                return p;

            var result = new Point();

            if (p.X > 1)
            {
                result.X = 1;
            }
            else if (p.X < 0)
            {
                result.X = 0;
            }
            else
            {
                result.X = p.X;
            }

            if (p.Y > 1)
            {
                result.Y = 1;
            }
            else if( p.Y < 0)
            {
                result.Y = 0;
            }
            else
            {
                result.Y = p.Y;
            }

            return result;
        }
    }
}
