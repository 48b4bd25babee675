namespace Tobii.Tech.NETCommon.Hooks
{
    using System;

    /// <summary>
    ///     <para>The WH_KEYBOARD_LL (low-level keyboard input event) hook.</para>
    ///     <para>
    ///         Before the WindowsHook.HookCallback returns, new events to the end of the keyboard buffer can be generated
    ///         by calling the <c>keybd_event</c> function.
    ///     </para>
    ///     https://msdn.microsoft.com/en-us/library/windows/desktop/ms644967%28v=vs.85%29.aspx .
    /// </summary>
    public struct Win32KeyboardHookStruct
    {
        /// <summary>
        /// Layout mirrors the native low-level keyboard hook structure; field order and types must
        /// not change.
        /// </summary>
        public int VkCode;

        public int ScanCode;

        public int Flags;

        public int Time;

        /// <summary>
        /// Pointer-sized, so the struct size differs between 32-bit and 64-bit processes.
        /// </summary>
        public IntPtr DwExtraInfo;
    }
}
