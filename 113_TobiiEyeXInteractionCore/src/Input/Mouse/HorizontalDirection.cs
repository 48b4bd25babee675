/*
 * Horizontal head direction: Left, Right and Center map to screens, while NotValid maps to none.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public enum HorizontalDirection
    {
        NotValid,
        Left,
        Center,
        Right,
    }
}
