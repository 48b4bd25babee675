/*
 * Named colors built with FromRgb, where each channel is 0 or 1 for full intensity, plus
 * Transparent taken from Color.Empty. The fields are mutable statics, so reassigning one changes
 * it for every user.
 */
namespace Tobii.JalmeTro.Interaction.Modules.LedControl
{
    public static class KnownColor
    {
        public static Color Transparent = Color.Empty;
        public static Color Black = Color.FromRgb(0, 0, 0);
        public static Color White = Color.FromRgb(1, 1, 1);
        public static Color Red = Color.FromRgb(1, 0, 0);
        public static Color Green = Color.FromRgb(0, 1, 0);
        public static Color Blue = Color.FromRgb(0, 0, 1);
        public static Color Yellow = Color.FromRgb(1, 1, 0);
        public static Color Cyan = Color.FromRgb(0, 1, 1);
        public static Color Magenta = Color.FromRgb(1, 0, 1);
    }
}
