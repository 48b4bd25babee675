/*
 * Packs a WPF color into a uint with alpha in the highest byte, then blue, then green, and red in
 * the lowest byte.
 */
using System.Windows.Media;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    internal static class ColorExtensions
    {
        public static uint ToAbgr(this Color color)
        {
            return ((uint)color.A << 24) | ((uint)color.B << 16) | ((uint)color.G << 8) | (uint)color.R;
        }
    }
}
