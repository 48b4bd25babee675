using System.Linq;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Input.Injection
{
    public class InputInjector : IInputInjector
    {
        private readonly User32Facade _user32;

        public InputInjector(User32Facade user32)
        {
            _user32 = user32;
        }

        public void InjectKeyboardAction(VirtualKey key, ButtonState state)
        {
            Send(new[] { ToInput(key, state) });
        }

        public void InjectInputDataSeries(InjectionDataSeries series)
        {
            Send(series.Data.Select(d => ToInput(d.Key, d.State)).ToArray());
        }

        private void Send(User32Facade.Input[] inputs)
        {
            _user32.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(User32Facade.Input)));
        }

        private User32Facade.Input ToInput(VirtualKey key, ButtonState state)
        {
            var flags = state == ButtonState.Up ? User32Facade.KeyboardInput.KEYEVENTF_KEYUP : 0;
            if (IsExtendedKey(key))
            {
                flags |= User32Facade.KeyboardInput.KEYEVENTF_EXTENDEDKEY;
            }

            var input = new User32Facade.Input { Type = User32Facade.Input.INPUT_KEYBOARD };
            input.Data.Keyboard = new User32Facade.KeyboardInput
            {
                VirtualKey = (ushort)key,
                ScanCode = (ushort)_user32.MapVirtualKey((uint)key, User32Facade.MapVirtualKeyMapTypes.VKeyToScancode),
                Flags = flags
            };
            return input;
        }

        /// <summary>
        /// Keys whose scan code carries the extended prefix; without the flag Windows reads them as
        /// their numeric-pad twins.
        /// </summary>
        private static bool IsExtendedKey(VirtualKey key)
        {
            switch (key)
            {
                case VirtualKey.RIGHT_CTRL:
                case VirtualKey.RIGHT_ALT:
                case VirtualKey.Insert:
                case VirtualKey.Delete:
                case VirtualKey.Home:
                case VirtualKey.End:
                case VirtualKey.PageUp:
                case VirtualKey.PageDown:
                case VirtualKey.Left:
                case VirtualKey.Up:
                case VirtualKey.Right:
                case VirtualKey.Down:
                case VirtualKey.NumLock:
                case VirtualKey.Divide:
                case VirtualKey.PrintScreen:
                case VirtualKey.LEFT_WINDOWS:
                case VirtualKey.RIGHT_WINDOWS:
                case VirtualKey.APP:
                    return true;
                default:
                    return false;
            }
        }
    }
}
