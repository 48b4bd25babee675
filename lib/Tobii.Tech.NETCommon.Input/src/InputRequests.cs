using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// Reads the asynchronous key state, which holds mouse buttons as keys too.
    /// </summary>
    public class InputRequests : IInputRequests
    {
        private readonly User32Facade _user32;

        public InputRequests(User32Facade user32)
        {
            _user32 = user32;
        }

        public bool IsKeyDown(VirtualKey key)
        {
            // The most significant bit is set while the key is down.
            return (_user32.GetAsyncKeyState((int)key) & 0x8000) != 0;
        }

        public bool IsMouseButtonDown(MouseButton button)
        {
            return IsKeyDown(button.ToVirtualKey());
        }
    }
}
