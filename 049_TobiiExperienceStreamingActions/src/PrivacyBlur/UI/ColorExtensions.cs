/*
 * Packs a color as alpha, blue, green, red from high to low byte; alpha 1 black gives 0x01000000.
 */
namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    using System.Windows.Media;

    internal static class ColorExtensions
    {
        public static uint ToAbgr( this Color color )
        {
            return (uint)color.A << 24 | (uint)color.B << 16 | (uint)color.G << 8 | (color.R);
        }
    }
}
