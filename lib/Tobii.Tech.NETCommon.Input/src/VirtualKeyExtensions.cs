namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// Classifies virtual keys and maps mouse buttons and modifier flags to them.
    /// </summary>
    public static class VirtualKeyExtensions
    {
        public static bool IsMouseButton(this VirtualKey key)
        {
            return key == VirtualKey.LeftMouseButton || key == VirtualKey.RightMouseButton || key == VirtualKey.MiddleMouseButton ||
                   key == VirtualKey.XButton1 || key == VirtualKey.XButton2;
        }

        public static bool IsControlKey(this VirtualKey key)
        {
            return key == VirtualKey.CTRL || key == VirtualKey.LEFT_CTRL || key == VirtualKey.RIGHT_CTRL;
        }

        public static bool IsShiftKey(this VirtualKey key)
        {
            return key == VirtualKey.SHIFT || key == VirtualKey.LEFT_SHIFT || key == VirtualKey.RIGHT_SHIFT;
        }

        public static bool IsAltKey(this VirtualKey key)
        {
            return key == VirtualKey.ALT || key == VirtualKey.LEFT_ALT || key == VirtualKey.RIGHT_ALT;
        }

        public static bool IsWinKey(this VirtualKey key)
        {
            return key == VirtualKey.LEFT_WINDOWS || key == VirtualKey.RIGHT_WINDOWS;
        }

        /// <summary>
        /// The modifier set a shortcut asks for; each included modifier counts on either side.
        /// </summary>
        public static ModifierKeys GetModifiers(bool ctrl, bool shift, bool alt, bool win)
        {
            var modifiers = ModifierKeys.None;
            modifiers |= ctrl ? ModifierKeys.Ctrl : ModifierKeys.None;
            modifiers |= shift ? ModifierKeys.Shift : ModifierKeys.None;
            modifiers |= alt ? ModifierKeys.Alt : ModifierKeys.None;
            modifiers |= win ? ModifierKeys.Win : ModifierKeys.None;
            return modifiers;
        }

        public static VirtualKey ToVirtualKey(this MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return VirtualKey.LeftMouseButton;
                case MouseButton.Right:
                    return VirtualKey.RightMouseButton;
                case MouseButton.Middle:
                    return VirtualKey.MiddleMouseButton;
                case MouseButton.XButton1:
                    return VirtualKey.XButton1;
                default:
                    return VirtualKey.XButton2;
            }
        }
    }
}
