/*
 * Pairs a zone ID with the brightness level to write to that zone.
 */
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes
{
    public class ZoneBrightness : IZoneBrightness
    {
        public int BrightnessLevel { get; set; }
        public int ZoneID { get; set; }
    }
}
