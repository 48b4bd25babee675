/*
 * Button and modifier values, each a distinct bit so combined states can be tested.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public enum MouseKeys
    {
        None = 0x0000,
        Control = 0x0008,
        Lbutton = 0x0001,
        Mbutton = 0x0010,
        Rbutton = 0x0002,
        Shift = 0x0004,
        Xbutton1 = 0x0020,
        Xbutton2 = 0x0040
    }
}
