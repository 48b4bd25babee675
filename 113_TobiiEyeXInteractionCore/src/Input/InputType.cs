/*
 * Kinds of input device: mouse, touchpad, keyboard or stick.
 */
namespace Tobii.EyeX.Interaction.Core.Input
{
    public enum InputType
    {
        Mouse,
        Touchpad,
        Keyboard,
        Stick,
    }
}
