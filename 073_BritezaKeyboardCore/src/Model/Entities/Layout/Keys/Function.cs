/*
 * Named non-character keys. None comes first, so it has the value 0 and is the default of any
 * Function field that has not been set.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys
{
    public enum Function
    {
        None,
        Backspace,
        Delete,
        End,
        Enter,
        Escape,
        Home,
        Insert,
        PrintScreen,
        NumLock,
        ScrollLock,
        Space,
        Tab,
        PageUp,
        PageDown,
        ArrowUp,
        ArrowRight,
        ArrowDown,
        ArrowLeft,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12
    }
}
