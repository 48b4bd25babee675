/*
 * Reports whether any mouse button, the left button or the right button is held.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public interface IMouseButtonsStateProvider
    {
        bool ButtonIsHeld();
        bool IsLeftButtonHeld();
        bool IsRightButtonHeld();
    }
}
