/*
 * Pairs a zone ID with the brightness level requested for it.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public interface IZoneBrightness
    {
        int ZoneID { get; set; }
        int BrightnessLevel { get; set; }
    }
}
