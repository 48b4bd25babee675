using System.Windows;
using Tobii.EyeX.Common.Presentation.Converters;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Diagnostics.Presentation
{
    /// <summary>
    /// A rectangle as a WPF Rect, for geometry bindings (its coordinates are fields, which bindings cannot read).
    /// </summary>
    public class RectangleToRectConverter : ValueConverterBase<Rectangle, Rect>
    {
        protected override Rect Convert(Rectangle value)
        {
            return new Rect(value.X, value.Y, value.Width, value.Height);
        }
    }
}
