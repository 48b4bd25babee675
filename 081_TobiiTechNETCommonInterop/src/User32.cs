namespace Tobii.Tech.NETCommon.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// A implementation for the User32 dll
    /// </summary>
    public sealed class User32 : User32Facade
    {
        private const string Dll = "user32.dll";

        #region native methods

        [DllImport(Dll, EntryPoint = "AttachThreadInput")]
        private static extern bool DoAttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        [DllImport(Dll, EntryPoint = "BringWindowToTop", SetLastError = true)]
        private static extern bool DoBringWindowToTop(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "CallNextHookEx")]
        private static extern IntPtr DoCallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

        [DllImport(Dll, EntryPoint = "ChildWindowFromPointEx")]
        private static extern IntPtr DoChildWindowFromPointEx(IntPtr hWndParent, Win32Point point, uint flags);

        [DllImport(Dll, EntryPoint = "CloseDesktop", SetLastError = true)]
        private static extern bool DoCloseDesktop(IntPtr hDesktop);

        [DllImport(Dll, EntryPoint = "EnumDisplayDevicesW", CharSet = CharSet.Unicode)]
        private static extern bool DoEnumDisplayDevices(string device, uint devNum, ref DisplayDevice displayDevice, uint flags);

        [DllImport(Dll, EntryPoint = "EnumWindows")]
        private static extern bool DoEnumWindows(EnumWindowsDelegate callback, IntPtr lParam);

        [DllImport(Dll, EntryPoint = "FindWindowW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr DoFindWindow(string className, string windowName);

        [DllImport(Dll, EntryPoint = "FindWindowExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr DoFindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string className, string windowName);

        [DllImport(Dll, EntryPoint = "GetAncestor")]
        private static extern IntPtr DoGetAncestor(IntPtr hWnd, uint flags);

        [DllImport(Dll, EntryPoint = "GetAsyncKeyState")]
        private static extern short DoGetAsyncKeyState(int virtualKey);

        [DllImport(Dll, EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DoGetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport(Dll, EntryPoint = "GetCursorInfo", SetLastError = true)]
        private static extern bool DoGetCursorInfo(ref CURSORINFO cursorInfo);

        [DllImport(Dll, EntryPoint = "GetCursorPos", SetLastError = true)]
        private static extern bool DoGetCursorPos(out Win32Point point);

        [DllImport(Dll, EntryPoint = "GetRawInputData")]
        private static extern uint DoGetRawInputData(IntPtr rawInput, uint command, IntPtr data, ref uint size, uint headerSize);

        [DllImport(Dll, EntryPoint = "GetRawInputDeviceInfoW", CharSet = CharSet.Unicode)]
        private static extern uint DoGetRawInputDeviceInfo(IntPtr device, uint command, StringBuilder data, ref uint size);

        [DllImport(Dll, EntryPoint = "GetDesktopWindow")]
        private static extern IntPtr DoGetDesktopWindow();

        [DllImport(Dll, EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr DoGetForegroundWindow();

        [DllImport(Dll, EntryPoint = "GetParent", SetLastError = true)]
        private static extern IntPtr DoGetParent(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "GetPhysicalCursorPos", SetLastError = true)]
        private static extern bool DoGetPhysicalCursorPos(ref Win32Point point);

        [DllImport(Dll, EntryPoint = "GetShellWindow")]
        private static extern IntPtr DoGetShellWindow();

        [DllImport(Dll, EntryPoint = "GetUserObjectInformationW", SetLastError = true)]
        private static extern bool DoGetUserObjectInformation(IntPtr hObject, int index, [Out] byte[] info, uint length, out uint lengthNeeded);

        [DllImport(Dll, EntryPoint = "GetWindowDC")]
        private static extern IntPtr DoGetWindowDC(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "GetWindowInfo", SetLastError = true)]
        private static extern bool DoGetWindowInfo(IntPtr hWnd, ref WindowInformation windowInformation);

        [DllImport(Dll, EntryPoint = "GetWindowLongW", SetLastError = true)]
        private static extern int DoGetWindowLong(IntPtr hWnd, int index);

        [DllImport(Dll, EntryPoint = "GetWindowPlacement", SetLastError = true)]
        private static extern bool DoGetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport(Dll, EntryPoint = "GetWindowRect", SetLastError = true)]
        private static extern bool DoGetWindowRect(IntPtr hWnd, ref Win32Rect rect);

        [DllImport(Dll, EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DoGetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport(Dll, EntryPoint = "GetWindowThreadProcessId", SetLastError = true)]
        private static extern uint DoGetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport(Dll, EntryPoint = "InitializeTouchInjection", SetLastError = true)]
        private static extern bool DoInitializeTouchInjection(uint maxCount, TouchFeedback feedbackMode);

        [DllImport(Dll, EntryPoint = "InjectTouchInput", SetLastError = true)]
        private static extern bool DoInjectTouchInput(int count, [In] PointerTouchInfo[] contacts);

        [DllImport(Dll, EntryPoint = "IsProcessDPIAware")]
        private static extern bool DoIsProcessDpiAware();

        [DllImport(Dll, EntryPoint = "IsWindow")]
        private static extern bool DoIsWindow(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "IsWindowEnabled")]
        private static extern bool DoIsWindowEnabled(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "IsWindowVisible")]
        private static extern bool DoIsWindowVisible(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "LoadCursorFromFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr DoLoadCursorFromFile(string fileName);

        [DllImport(Dll, EntryPoint = "LockWorkStation", SetLastError = true)]
        private static extern bool DoLockWorkStation();

        [DllImport(Dll, EntryPoint = "LogicalToPhysicalPointForPerMonitorDPI")]
        private static extern bool DoLogicalToPhysicalPointForPerMonitorDpi(IntPtr hWnd, ref Win32Point point);

        [DllImport(Dll, EntryPoint = "MapVirtualKeyW")]
        private static extern uint DoMapVirtualKey(uint code, MapVirtualKeyMapTypes mapType);

        [DllImport(Dll, EntryPoint = "OpenInputDesktop", SetLastError = true)]
        private static extern IntPtr DoOpenInputDesktop(uint flags, bool inherit, uint desiredAccess);

        [DllImport(Dll, EntryPoint = "PostMessageW", SetLastError = true)]
        private static extern bool DoPostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport(Dll, EntryPoint = "ReleaseDC")]
        private static extern bool DoReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport(Dll, EntryPoint = "SendMessageW")]
        private static extern IntPtr DoSendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport(Dll, EntryPoint = "SetActiveWindow", SetLastError = true)]
        private static extern IntPtr DoSetActiveWindow(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "SetCursorPos", SetLastError = true)]
        private static extern bool DoSetCursorPos(int x, int y);

        [DllImport(Dll, EntryPoint = "RegisterHotKey", SetLastError = true)]
        private static extern bool DoRegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint virtualKey);

        [DllImport(Dll, EntryPoint = "RegisterRawInputDevices", SetLastError = true)]
        private static extern bool DoRegisterRawInputDevices(RawInputDevice[] devices, uint count, uint size);

        [DllImport(Dll, EntryPoint = "SendInput", SetLastError = true)]
        private static extern uint DoSendInput(uint count, Input[] inputs, int size);

        [DllImport(Dll, EntryPoint = "SetFocus", SetLastError = true)]
        private static extern IntPtr DoSetFocus(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "SetForegroundWindow")]
        private static extern bool DoSetForegroundWindow(IntPtr hWnd);

        [DllImport(Dll, EntryPoint = "SetPhysicalCursorPos", SetLastError = true)]
        private static extern bool DoSetPhysicalCursorPos(int x, int y);

        [DllImport(Dll, EntryPoint = "SetProcessDPIAware")]
        private static extern bool DoSetProcessDPIAware();

        [DllImport(Dll, EntryPoint = "SetSystemCursor", SetLastError = true)]
        private static extern bool DoSetSystemCursor(IntPtr hCursor, uint id);

        [DllImport(Dll, EntryPoint = "SetWinEventHook")]
        private static extern IntPtr DoSetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate winEventProc, uint idProcess, uint idThread, uint flags);

        [DllImport(Dll, EntryPoint = "SetWindowDisplayAffinity", SetLastError = true)]
        private static extern bool DoSetWindowDisplayAffinity(IntPtr hWnd, DisplayAffinity affinity);

        [DllImport(Dll, EntryPoint = "SetWindowLongW", SetLastError = true)]
        private static extern int DoSetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport(Dll, EntryPoint = "SetWindowPlacement", SetLastError = true)]
        private static extern bool DoSetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport(Dll, EntryPoint = "SetWindowPos", SetLastError = true)]
        private static extern int DoSetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport(Dll, EntryPoint = "SetWindowsHookExW", SetLastError = true)]
        private static extern IntPtr DoSetWindowsHookEx(int hookType, HookProc hookProc, IntPtr module, uint threadId);

        [DllImport(Dll, EntryPoint = "ShowWindow")]
        private static extern bool DoShowWindow(IntPtr hWnd, int cmdShow);

        [DllImport(Dll, EntryPoint = "SystemParametersInfoW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DoSystemParametersInfo(uint action, uint param, StringBuilder pvParam, uint winIni);

        [DllImport(Dll, EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        private static extern bool DoSystemParametersInfo(uint action, uint param, ref int pvParam, uint winIni);

        [DllImport(Dll, EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        private static extern bool DoSystemParametersInfo(uint action, int param, IntPtr pvParam, uint winIni);

        [DllImport(Dll, EntryPoint = "UnhookWinEvent")]
        private static extern bool DoUnhookWinEvent(IntPtr hWinEventHook);

        [DllImport(Dll, EntryPoint = "UnhookWindowsHookEx", SetLastError = true)]
        private static extern bool DoUnhookWindowsHookEx(IntPtr hook);

        [DllImport(Dll, EntryPoint = "UnregisterHotKey", SetLastError = true)]
        private static extern bool DoUnregisterHotKey(IntPtr hWnd, int id);

        [DllImport(Dll, EntryPoint = "WindowFromPoint")]
        private static extern IntPtr DoWindowFromPoint(Win32Point point);

        #endregion

        #region Public Methods

        public override bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach) => DoAttachThreadInput(idAttach, idAttachTo, attach);

        public override bool BringWindowToTop(IntPtr hWnd) => DoBringWindowToTop(hWnd);

        public override IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam) => DoCallNextHookEx(hook, code, wParam, lParam);

        public override IntPtr ChildWindowFromPointEx(IntPtr hWndParent, Win32Point point, uint flags) => DoChildWindowFromPointEx(hWndParent, point, flags);

        public override bool CloseDesktop(IntPtr hDesktop) => DoCloseDesktop(hDesktop);

        public override bool EnumDisplayDevices(string device, uint devNum, ref DisplayDevice displayDevice, uint flags) => DoEnumDisplayDevices(device, devNum, ref displayDevice, flags);

        public override bool EnumWindows(EnumWindowsDelegate callback, IntPtr lParam) => DoEnumWindows(callback, lParam);

        public override IntPtr FindWindow(string className, string windowName) => DoFindWindow(className, windowName);

        public override IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string className, string windowName) =>
            DoFindWindowEx(hWndParent, hWndChildAfter, className, windowName);

        public override IntPtr GetAncestor(IntPtr hWnd, uint flags) => DoGetAncestor(hWnd, flags);

        public override short GetAsyncKeyState(int virtualKey) => DoGetAsyncKeyState(virtualKey);

        public override int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount) => DoGetClassName(hWnd, className, maxCount);

        public override bool GetCursorInfo(out CURSORINFO cursorInfo)
        {
            // The native call reads cbSize, so the struct goes in filled rather than empty.
            cursorInfo = new CURSORINFO { cbSize = Marshal.SizeOf(typeof(CURSORINFO)) };
            return DoGetCursorInfo(ref cursorInfo);
        }

        public override bool GetCursorPos(out Win32Point point) => DoGetCursorPos(out point);

        public override IntPtr GetDesktopWindow() => DoGetDesktopWindow();

        public override IntPtr GetForegroundWindow() => DoGetForegroundWindow();

        public override IntPtr GetParent(IntPtr hWnd) => DoGetParent(hWnd);

        public override bool GetPhysicalCursorPos(ref Win32Point point) => DoGetPhysicalCursorPos(ref point);

        public override uint GetRawInputData(IntPtr rawInput, uint command, IntPtr data, ref uint size, uint headerSize) =>
            DoGetRawInputData(rawInput, command, data, ref size, headerSize);

        public override uint GetRawInputDeviceInfo(IntPtr device, uint command, StringBuilder data, ref uint size) => DoGetRawInputDeviceInfo(device, command, data, ref size);

        public override IntPtr GetShellWindow() => DoGetShellWindow();

        public override bool GetUserObjectInformation(IntPtr hObject, int index, byte[] info, uint length, out uint lengthNeeded) =>
            DoGetUserObjectInformation(hObject, index, info, length, out lengthNeeded);

        public override IntPtr GetWindowDC(IntPtr hWnd) => DoGetWindowDC(hWnd);

        public override bool GetWindowInfo(IntPtr hWnd, ref WindowInformation windowInformation) => DoGetWindowInfo(hWnd, ref windowInformation);

        public override int GetWindowLong(IntPtr hWnd, int index) => DoGetWindowLong(hWnd, index);

        public override bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement)
        {
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            return DoGetWindowPlacement(hWnd, ref placement);
        }

        public override bool GetWindowRect(IntPtr hWnd, ref Win32Rect rect) => DoGetWindowRect(hWnd, ref rect);

        public override int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount) => DoGetWindowText(hWnd, text, maxCount);

        public override uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId) => DoGetWindowThreadProcessId(hWnd, out processId);

        public override bool InitializeTouchInjection(uint maxCount, TouchFeedback feedbackMode) => DoInitializeTouchInjection(maxCount, feedbackMode);

        public override bool InjectTouchInput(int count, PointerTouchInfo[] contacts) => DoInjectTouchInput(count, contacts);

        public override bool IsProcessDpiAware() => DoIsProcessDpiAware();

        public override bool IsWindow(IntPtr hWnd) => DoIsWindow(hWnd);

        public override bool IsWindowEnabled(IntPtr hWnd) => DoIsWindowEnabled(hWnd);

        public override bool IsWindowVisible(IntPtr hWnd) => DoIsWindowVisible(hWnd);

        public override IntPtr LoadCursorFromFile(string fileName) => DoLoadCursorFromFile(fileName);

        public override bool LockWorkStation() => DoLockWorkStation();

        public override bool LogicalToPhysicalPointForPerMonitorDpi(IntPtr hWnd, ref Win32Point point) => DoLogicalToPhysicalPointForPerMonitorDpi(hWnd, ref point);

        public override uint MapVirtualKey(uint code, MapVirtualKeyMapTypes mapType) => DoMapVirtualKey(code, mapType);

        public override IntPtr OpenInputDesktop(uint flags, bool inherit, uint desiredAccess) => DoOpenInputDesktop(flags, inherit, desiredAccess);

        public override bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) => DoPostMessage(hWnd, msg, wParam, lParam);

        public override bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint virtualKey) => DoRegisterHotKey(hWnd, id, modifiers, virtualKey);

        public override bool RegisterRawInputDevices(RawInputDevice[] devices, uint count, uint size) => DoRegisterRawInputDevices(devices, count, size);

        public override bool ReleaseDC(IntPtr hWnd, IntPtr hDc) => DoReleaseDC(hWnd, hDc);

        public override uint SendInput(uint count, Input[] inputs, int size) => DoSendInput(count, inputs, size);

        public override IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) => DoSendMessage(hWnd, msg, wParam, lParam);

        public override IntPtr SetActiveWindow(IntPtr hWnd) => DoSetActiveWindow(hWnd);

        public override bool SetCursorPos(int x, int y) => DoSetCursorPos(x, y);

        public override IntPtr SetFocus(IntPtr hWnd) => DoSetFocus(hWnd);

        public override bool SetForegroundWindow(IntPtr hWnd) => DoSetForegroundWindow(hWnd);

        public override bool SetPhysicalCursorPos(int x, int y) => DoSetPhysicalCursorPos(x, y);

        public override bool SetProcessDPIAware() => DoSetProcessDPIAware();

        public override bool SetSystemCursor(IntPtr hCursor, uint id) => DoSetSystemCursor(hCursor, id);

        public override void SetTransparentToolWindow(IntPtr hWnd)
        {
            var extendedStyle = DoGetWindowLong(hWnd, GwlExstyle);
            DoSetWindowLong(hWnd, GwlExstyle, extendedStyle | WsExTransparent | WsExToolwindow);
        }

        public override void SetTransparentToolWindow(System.Windows.Window window)
        {
            SetTransparentToolWindow(new System.Windows.Interop.WindowInteropHelper(window).Handle);
        }

        public override IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate winEventProc, uint idProcess, uint idThread, uint flags) =>
            DoSetWinEventHook(eventMin, eventMax, hmodWinEventProc, winEventProc, idProcess, idThread, flags);

        public override IntPtr SetWindowsHookEx(int hookType, HookProc hookProc, IntPtr module, uint threadId) => DoSetWindowsHookEx(hookType, hookProc, module, threadId);

        public override bool SetWindowDisplayAffinity(IntPtr hWnd, DisplayAffinity affinity) => DoSetWindowDisplayAffinity(hWnd, affinity);

        public override int SetWindowLong(IntPtr hWnd, int index, int newLong) => DoSetWindowLong(hWnd, index, newLong);

        public override bool SetWindowPlacement(IntPtr hWnd, WINDOWPLACEMENT placement)
        {
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            return DoSetWindowPlacement(hWnd, ref placement);
        }

        public override int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, uint flags) =>
            DoSetWindowPos(hWnd, hWndInsertAfter, x, y, width, height, flags);

        public override bool ShowWindow(IntPtr hWnd, int cmdShow) => DoShowWindow(hWnd, cmdShow);

        public override bool SystemParametersInfo(uint action, uint param, StringBuilder pvParam, uint winIni) => DoSystemParametersInfo(action, param, pvParam, winIni);

        public override bool SystemParametersInfo(uint action, uint param, ref int pvParam, uint winIni) => DoSystemParametersInfo(action, param, ref pvParam, winIni);

        public override bool SystemParametersInfo(uint action, int param, IntPtr pvParam, uint winIni) => DoSystemParametersInfo(action, param, pvParam, winIni);

        public override bool UnhookWinEvent(IntPtr hWinEventHook) => DoUnhookWinEvent(hWinEventHook);

        public override bool UnhookWindowsHookEx(IntPtr hook) => DoUnhookWindowsHookEx(hook);

        public override bool UnregisterHotKey(IntPtr hWnd, int id) => DoUnregisterHotKey(hWnd, id);

        public override IntPtr WindowFromPoint(Win32Point point) => DoWindowFromPoint(point);

        #endregion
    }
}
