/*
 * Chooses how scrolling is delivered: as a posted window message or through SendInput.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public enum MouseScrollAction
    {
        PostMessage,
        SendInput
    }
}
