/*
 * Extensions that convert pixel values and System.Drawing rectangles into WPF units through one
 * shared DiuConverter; assigning a new DiuConverter changes every later conversion.
 */
using System.Windows;

namespace Briteza.Bundle.Utils.Extensions;

public static class DiuConverterExtensions
{
    public static DiuConverter DiuConverter { get; set; } = new();

    public static Rect ToDiuRectangle(this System.Drawing.Rectangle rect)
    {
        return new Rect(
            DiuConverter.ConvertPixelToDiu(rect.Left),
            DiuConverter.ConvertPixelToDiu(rect.Top),
            DiuConverter.ConvertPixelToDiu(rect.Width),
            DiuConverter.ConvertPixelToDiu(rect.Height));
    }

    public static double ToDiu(this int pixelValue)
    {
        return DiuConverter.ConvertPixelToDiu(pixelValue);
    }
}
