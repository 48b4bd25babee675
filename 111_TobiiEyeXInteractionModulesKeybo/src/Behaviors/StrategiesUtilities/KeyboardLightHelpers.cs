/*
 * Static helpers that read an install folder and six zone colours from the registry, and turn a
 * fade time into the brightness step to apply on each update.
 */
using System.Collections.Generic;
using LightFX;
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities
{
    internal static class KeyboardLightHelpers
    {
        public static string GetPathFromRegistry(string registryKey)
        {
            // Registry.GetValue gives null when the key or the InstallDir value is missing. The
            // cast throws InvalidCastException if the stored value is not a string.
            return (string)Registry.GetValue(registryKey, "InstallDir", null);
        }

        public static void GetColorsFromRegistry(ref List<LFX_ColorStruct> colors)
        {
            // The caller's list is replaced by a new one rather than filled in place, which is why
            // the parameter is passed by ref.
            colors = new List<LFX_ColorStruct>();
            byte red, green, blue, brightness;
            // Reads value names Group01 through Group06, so the result always holds six colours in
            // that order.
            for (int i = 1; i < 7; ++i)
            {
                LightFXConfigurator.Classes.Helpers.Utils.GetColorComponents(
                    (string)Registry.GetValue(
                        "HKEY_CURRENT_USER\\SOFTWARE\\Cyberel\\Cyberel AlienFX\\ZoneColors", 
                        "Group0"+i,
                        null),
                    out red,
                    out green,
                    out blue,
                    out brightness);
                colors.Add(new LFX_ColorStruct(red, green, blue, brightness));
            }
        }

        public static byte CalculateDeltaValue(double duration, int updateFrequency, int lightIntensity)
        {
            // 1000 / updateFrequency is integer division, and an updateFrequency of zero throws.
            // Example: at 30 Hz, 1000 / 30 = 33; 33 / 500 ms = 0.066; times an intensity of 100
            // gives 6.6.
            var deltaValue = 1000 / updateFrequency / duration;
            // The cast to byte drops the fraction, so the 6.6 above becomes a step of 6.
            return (byte)(lightIntensity * deltaValue);
        }
    }
}
