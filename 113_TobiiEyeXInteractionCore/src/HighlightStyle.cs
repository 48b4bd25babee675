/*
 * Lists the visual styles for highlighting, including debug and circle variants.
 */
namespace Tobii.EyeX.Interaction.Core
{
    public enum HighlightStyle
    {
        ModernUi,
        Debug,
        DefaultUi,
        HighlightCircle,
        DebugCircle,
    }
}
