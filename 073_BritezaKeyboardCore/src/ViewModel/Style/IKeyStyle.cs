/*
 * Visual settings of a key: colors as strings, border thickness, margin and a font size multiplier
 * that may be null.
 */
namespace Briteza.Keyboard.Core.ViewModel.Style
{
    public interface IKeyStyle
    {
        string BackgroundColor { get; }

        string ForegroundColor { get; }

        string BorderColor { get; }

        string IconColor { get; }

        double? FontSizeMultiplier { get; }

        Thickness BorderThickness { get; }

        KeyMargin Margin { get; }
    }
}
