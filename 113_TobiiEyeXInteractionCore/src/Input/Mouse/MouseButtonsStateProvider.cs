using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// Provides information about if mouse buttons are held/pressed, etc...
    /// </summary>
    public class MouseButtonsStateProvider : IMouseButtonsStateProvider
    {
        private readonly User32Facade _user32;

        /// <summary>
        /// Create a new mouse buttons state provider.
        /// </summary>
        public MouseButtonsStateProvider(User32Facade user32)
        {
            _user32 = user32;
        }

        /// <summary>
        /// Whether the left button is currently pressed.
        /// </summary>
        public bool IsLeftButtonHeld()
        {
            // Virtual key 1 is the left button; bit 0x8000 of the async key state is set while the
            // key is down.
            return (_user32.GetAsyncKeyState(1) & 0x8000) != 0;
        }


        /// <summary>
        /// Whether the right button is currently pressed.
        /// </summary>
        public bool IsRightButtonHeld()
        {
            // Virtual key 2 is the right button.
            return (_user32.GetAsyncKeyState(2) & 0x8000) != 0;
        }


        /// <summary>
        /// Whether either the left of right button is currently pressed.
        /// </summary>
        public bool ButtonIsHeld()
        {
            // Middle and extra buttons are not considered.
            return IsLeftButtonHeld() || IsRightButtonHeld();
        }
    }
}
