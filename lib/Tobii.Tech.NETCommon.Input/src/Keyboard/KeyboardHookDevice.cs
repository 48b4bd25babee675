using System;
using Tobii.Tech.NETCommon.Hooks;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Input.Keyboard
{
    /// <summary>
    /// The keyboard, read through a low-level keyboard hook. Every key event is reported; one that
    /// the acquisition profile acquires is also swallowed, so other programs never see it.
    /// </summary>
    public class KeyboardHookDevice : LowLevelHookDevice<Win32KeyboardHookStruct>, IKeyboard
    {
        private const int LlkhfExtended = 0x01;
        private const int LlkhfInjected = 0x10;
        private const int LlkhfUp = 0x80;

        private readonly IKeyboardStateReader _keyboardStateReader;

        public event EventHandler<KeyEventArgs> KeyDown = (s, e) => { };
        public event EventHandler<KeyEventArgs> KeyUp = (s, e) => { };

        public KeyboardHookDevice(IDispatcherWorkerThread dispatcherWorkerThread, IKeyboardStateReader keyboardStateReader, IInputAcquisitionProfile acquisitionProfile)
            : base(dispatcherWorkerThread, Win32HookType.KeyboardLowLevel, acquisitionProfile, "Keyboard hook", false)
        {
            _keyboardStateReader = keyboardStateReader;
        }

        public void SetRootInputAcquisitionProfile(IInputAcquisitionProfile newRootProfile)
        {
            AcquisitionProfile = newRootProfile;
        }

        public override void OnDataReceived(int message, Win32KeyboardHookStruct data, out int callbackLresult)
        {
            var keyData = new KeyData(
                MonotonicTimestamp.Now(),
                data.Time,
                (data.Flags & LlkhfInjected) != 0,
                (VirtualKey)data.VkCode,
                new ScanCode(data.ScanCode),
                (data.Flags & LlkhfExtended) != 0,
                (data.Flags & LlkhfUp) != 0 ? ButtonState.Up : ButtonState.Down,
                _keyboardStateReader);

            // Decided before the event is raised, since handlers may change what is acquired.
            callbackLresult = AcquisitionProfile != null && AcquisitionProfile.IsButtonAcquired(keyData) ? 1 : 0;

            var args = new KeyEventArgs(keyData);
            if (keyData.ButtonState == ButtonState.Down)
            {
                KeyDown(this, args);
            }
            else
            {
                KeyUp(this, args);
            }
        }
    }
}
