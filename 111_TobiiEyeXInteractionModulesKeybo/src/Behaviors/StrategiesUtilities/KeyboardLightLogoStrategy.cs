/*
 * Options for logo lighting: driven by presence or by gaze.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities
{
    public enum KeyboardLightLogoStrategy
    {
        Presence,
        AtGaze
    }
}
