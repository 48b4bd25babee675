/*
 * Where the gaze falls: on screen, off screen or on the keyboard.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities
{
    public enum GazeRegion
    {
        OnScreen,
        OffScreen,
        OnKeyboard
    }
}
