namespace Tobii.Tech.NETCommon.Input.Keyboard
{
    /// <summary>
    /// Tells the modifier keys (Ctrl, Shift, Alt and Windows, either side) from the others.
    /// </summary>
    public static class KeyboardModifiers
    {
        public static bool IsModifierKey(VirtualKey key)
        {
            return key.IsControlKey() || key.IsShiftKey() || key.IsAltKey() || key.IsWinKey();
        }

        public static bool IsControlKey(VirtualKey key)
        {
            return key.IsControlKey();
        }

        public static bool IsShiftKey(VirtualKey key)
        {
            return key.IsShiftKey();
        }

        public static bool IsAltKey(VirtualKey key)
        {
            return key.IsAltKey();
        }
    }
}
