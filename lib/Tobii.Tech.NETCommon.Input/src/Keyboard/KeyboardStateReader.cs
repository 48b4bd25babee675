using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Input.Keyboard
{
    public class KeyboardStateReader : IKeyboardStateReader
    {
        private readonly User32Facade _user32;

        public KeyboardStateReader(User32Facade user32)
        {
            _user32 = user32;
        }

        public bool IsKeyDown(VirtualKey key)
        {
            return (_user32.GetAsyncKeyState((int)key) & 0x8000) != 0;
        }
    }
}
