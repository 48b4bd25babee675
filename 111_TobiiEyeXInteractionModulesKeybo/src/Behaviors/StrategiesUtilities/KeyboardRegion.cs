/*
 * Keyboard regions from right to left, numbered 0 to 3, with None as -1.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities
{
    public enum KeyboardRegion
    {
        None = -1,
        Right,
        RightCenter,
        LeftCenter,
        Left,
    }
}
