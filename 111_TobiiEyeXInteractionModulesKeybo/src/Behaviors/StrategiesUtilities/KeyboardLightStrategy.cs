/*
 * Options for how keyboard lighting follows the gazed regions.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities
{
    public enum KeyboardLightStrategy
    {
        GazedLeftRightRegion,
        AtGaze,
        GazedRegionOnly
    }
}
