// Stands in for the AlienFX configurator's colour helper (LightFXConfigurator.dll): splits a stored zone colour,
// written as hexadecimal red, green, blue and brightness ("RRGGBBLL"), into its four components.
using System.Globalization;

namespace LightFXConfigurator.Classes.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// A missing or malformed value gives all components zero.
        /// </summary>
        public static void GetColorComponents(string color, out byte red, out byte green, out byte blue, out byte brightness)
        {
            red = green = blue = brightness = 0;
            if (color == null || color.Length != 8 || !uint.TryParse(color, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return;
            }

            red = (byte)(value >> 24);
            green = (byte)(value >> 16);
            blue = (byte)(value >> 8);
            brightness = (byte)value;
        }
    }
}
