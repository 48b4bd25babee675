namespace Tobii.Tech.NETCommon.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// A facade class wrapping the User32 dll
    /// </summary>
    public abstract class User32Facade
    {
        #region public constants

        /// <summary>
        /// ChildWindowFromPointEx flags (CWP_*): which child windows are skipped.
        /// </summary>
        public const uint CwpSkipinvisible = 0x0001;
        public const uint CwpSkipdisabled = 0x0002;
        public const uint CwpSkiptransparent = 0x0004;

        /// <summary>
        /// GetAncestor flag: the root window, found by walking the parent chain.
        /// </summary>
        public const uint GARoot = 2;
        public const uint GA_ROOT = GARoot;

        /// <summary>
        /// GetWindowLong index of the extended window style.
        /// </summary>
        public const int GwlExstyle = -20;
        public const int GWL_EXSTYLE = GwlExstyle;

        /// <summary>
        /// Extended window styles, as GetWindowLong returns them.
        /// </summary>
        public const int WsExTransparent = 0x00000020;
        public const int WsExToolwindow = 0x00000080;
        public const int WS_EX_TRANSPARENT = WsExTransparent;
        public const int WS_EX_LAYERED = 0x00080000;

        /// <summary>
        /// WINDOWPLACEMENT.showCmd values.
        /// </summary>
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_SHOWMAXIMIZED = 3;

        /// <summary>
        /// Win event raised when the input desktop is switched (EVENT_SYSTEM_DESKTOPSWITCH).
        /// </summary>
        public const uint SystemDesktopswitch = 0x0020;

        #endregion

        #region public enums

        /// <summary>
        /// ChildWindowFromPointEx flags, as an enum.
        /// </summary>
        [Flags]
        public enum GroupFlags : uint
        {
            CwpAll = 0x0000,
            CwpSkipinvisible = User32Facade.CwpSkipinvisible,
            CwpSkipdisabled = User32Facade.CwpSkipdisabled,
            CwpSkiptransparent = User32Facade.CwpSkiptransparent
        }

        /// <summary>
        /// GetAncestor flags, as an enum.
        /// </summary>
        public enum GetAncestorFlags : uint
        {
            GaParent = 1,
            GaRoot = User32Facade.GARoot,
            GaRootOwner = 3
        }

        /// <summary>
        /// Window styles; WS_EX_TOPMOST is an extended style.
        /// </summary>
        [Flags]
        public enum WindowStyles : uint
        {
            WS_EX_TOPMOST = 0x00000008
        }

        /// <summary>
        /// Extended window styles to pass to a window's AddWindowStyles.
        /// </summary>
        public static class WindowsStylesExtended
        {
            public const int ToolWindow = WsExToolwindow;
        }

        /// <summary>
        /// SetWindowDisplayAffinity values. WDA_EXCLUDEFROMCAPTURE keeps the window out of every
        /// capture; it is DisplayAffinityMonitor with the AllowCapture bit.
        /// </summary>
        [Flags]
        public enum DisplayAffinity : uint
        {
            None = 0x00,
            DisplayAffinityMonitor = 0x01,
            AllowCapture = 0x10,
            WDA_EXCLUDEFROMCAPTURE = AllowCapture | DisplayAffinityMonitor,
            WindowCapture = WDA_EXCLUDEFROMCAPTURE
        }

        /// <summary>
        /// DISPLAY_DEVICE state flags. DisplayDeviceModeSpruious is DISPLAY_DEVICE_MODESPRUNED.
        /// </summary>
        [Flags]
        public enum DisplayDeviceStates : uint
        {
            DisplayDeviceActive = 0x00000001,
            DisplayDeviceAttached = 0x00000002,
            DisplayDevicePrimaryDevice = 0x00000004,
            DisplayDeviceModeSpruious = 0x08000000
        }

        /// <summary>
        /// The system cursors SetSystemCursor replaces (OCR_*).
        /// </summary>
        public enum SystemCursorId : uint
        {
            Arrow = 32512,
            OCR_NORMAL = Arrow,
            IBeam = 32513,
            Wait = 32514,
            Cross = 32515,
            UpArrow = 32516,
            SizeNWSE = 32642,
            SizeNESW = 32643,
            SizeWE = 32644,
            SizeNS = 32645,
            SizeAll = 32646,
            No = 32648,
            Hand = 32649,
            AppStarting = 32650
        }

        /// <summary>
        /// MapVirtualKey translations (MAPVK_*).
        /// </summary>
        public enum MapVirtualKeyMapTypes : uint
        {
            VKeyToScancode = 0,
            ScancodeToVKey = 1,
            VKeyToChar = 2,
            ScancodeToVKeyEx = 3
        }

        /// <summary>
        /// POINTER_INPUT_TYPE
        /// </summary>
        public enum PointerInputType
        {
            POINTER = 1,
            TOUCH = 2,
            PEN = 3,
            MOUSE = 4
        }

        /// <summary>
        /// POINTER_FLAGS of an injected contact.
        /// </summary>
        [Flags]
        public enum PointerFlags : uint
        {
            NONE = 0x00000000,
            INRANGE = 0x00000002,
            INCONTACT = 0x00000004,
            DOWN = 0x00010000,
            UPDATE = 0x00020000,
            UP = 0x00040000
        }

        [Flags]
        public enum TouchFlags : uint
        {
            NONE = 0x00000000
        }

        /// <summary>
        /// Which optional fields of a PointerTouchInfo are valid.
        /// </summary>
        [Flags]
        public enum TouchMask : uint
        {
            NONE = 0x00000000,
            CONTACTAREA = 0x00000001,
            ORIENTATION = 0x00000002,
            PRESSURE = 0x00000004
        }

        /// <summary>
        /// Visual feedback shown for injected touch input.
        /// </summary>
        public enum TouchFeedback : uint
        {
            TOUCH_FEEDBACK_DEFAULT = 0x1,
            TOUCH_FEEDBACK_INDIRECT = 0x2,
            TOUCH_FEEDBACK_NONE = 0x3
        }

        #endregion

        #region public structs and delegates

        public delegate bool EnumWindowsDelegate(IntPtr hWnd, int lParam);

        public delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        /// <summary>
        /// A SetWindowsHookEx callback; for the low-level hooks lParam points at the hook struct.
        /// </summary>
        public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The native RAWINPUTDEVICE struct: a usage page and usage to receive WM_INPUT for.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RawInputDevice
        {
            public const uint RIDEV_REMOVE = 0x00000001;
            public const uint RIDEV_INPUTSINK = 0x00000100;

            public ushort UsagePage;
            public ushort Usage;
            public uint Flags;
            public IntPtr Target;
        }

        /// <summary>
        /// The native INPUT struct for SendInput. The union holds the mouse form too, since that
        /// sets the size SendInput checks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Input
        {
            public const uint INPUT_KEYBOARD = 1;

            public uint Type;
            public InputUnion Data;
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct InputUnion
        {
            [FieldOffset(0)]
            public MouseInput Mouse;
            [FieldOffset(0)]
            public KeyboardInput Keyboard;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MouseInput
        {
            public int X;
            public int Y;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// The native KEYBDINPUT struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KeyboardInput
        {
            public const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
            public const uint KEYEVENTF_KEYUP = 0x0002;

            public ushort VirtualKey;
            public ushort ScanCode;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// The native CURSORINFO struct; cbSize must hold its marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CURSORINFO
        {
            public int cbSize;
            /// <summary>
            /// 1 (CURSOR_SHOWING) when the cursor is shown.
            /// </summary>
            public int flags;
            public IntPtr hCursor;
            public Win32Point ptScreenPos;
        }

        /// <summary>
        /// The native WINDOWPLACEMENT struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Win32Point ptMinPosition;
            public Win32Point ptMaxPosition;
            public Win32Rect rcNormalPosition;
        }

        /// <summary>
        /// The native WINDOWINFO struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WindowInformation
        {
            public uint cbSize;
            public Win32Rect rcWindow;
            public Win32Rect rcClient;
            public uint dwStyle;
            public WindowStyles dwExStyle;
            /// <summary>
            /// 1 (WS_ACTIVECAPTION) when the window is active.
            /// </summary>
            public uint dwWindowStatus;
            public uint cxWindowBorders;
            public uint cyWindowBorders;
            public ushort atomWindowType;
            public ushort wCreatorVersion;

            /// <summary>
            /// Fills in cbSize; the argument is not used.
            /// </summary>
            public WindowInformation(bool? filler) : this()
            {
                cbSize = (uint)Marshal.SizeOf(typeof(WindowInformation));
            }
        }

        /// <summary>
        /// The native DISPLAY_DEVICE struct; cb must hold its marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DisplayDevice
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public DisplayDeviceStates DeviceStates;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// The native RAWMOUSE struct, as delivered in WM_INPUT. Buttons and ButtonsInfo share
        /// their storage.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct RawMouse
        {
            public const uint RI_MOUSE_BUTTON_1_DOWN = 0x0001;
            public const uint RI_MOUSE_BUTTON_1_UP = 0x0002;
            public const uint RI_MOUSE_BUTTON_2_DOWN = 0x0004;
            public const uint RI_MOUSE_BUTTON_2_UP = 0x0008;
            public const uint RI_MOUSE_BUTTON_3_DOWN = 0x0010;
            public const uint RI_MOUSE_BUTTON_3_UP = 0x0020;
            public const uint RI_MOUSE_BUTTON_4_DOWN = 0x0040;
            public const uint RI_MOUSE_BUTTON_4_UP = 0x0080;
            public const uint RI_MOUSE_BUTTON_5_DOWN = 0x0100;
            public const uint RI_MOUSE_BUTTON_5_UP = 0x0200;
            public const uint RI_MOUSE_WHEEL = 0x0400;

            [FieldOffset(0)]
            public ushort Flags;
            [FieldOffset(4)]
            public uint Buttons;
            [FieldOffset(4)]
            public RawMouseButtonsInfo ButtonsInfo;
            [FieldOffset(8)]
            public uint RawButtons;
            [FieldOffset(12)]
            public int LastX;
            [FieldOffset(16)]
            public int LastY;
            [FieldOffset(20)]
            public uint ExtraInformation;
        }

        /// <summary>
        /// The two halves of RawMouse.Buttons: the transition flags and, for a wheel event, the
        /// signed wheel delta.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RawMouseButtonsInfo
        {
            public ushort ButtonFlags;
            public ushort ButtonData;
        }

        /// <summary>
        /// The native POINTER_INFO struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PointerInfo
        {
            public PointerInputType PointerType;
            public uint PointerId;
            public uint FrameId;
            public PointerFlags PointerFlags;
            public IntPtr SourceDevice;
            public IntPtr WindowTarget;
            public Win32Point PixelLocation;
            public Win32Point HimetricLocation;
            public Win32Point PixelLocationRaw;
            public Win32Point HimetricLocationRaw;
            public uint Time;
            public uint HistoryCount;
            public int InputData;
            public uint KeyStates;
            public ulong PerformanceCount;
            public int ButtonChangeType;
        }

        /// <summary>
        /// The native POINTER_TOUCH_INFO struct, one contact for InjectTouchInput.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PointerTouchInfo
        {
            public PointerInfo PointerInfo;
            public TouchFlags TouchFlags;
            public TouchMask TouchMasks;
            public Win32Rect ContactArea;
            public Win32Rect ContactAreaRaw;
            public uint Orientation;
            public uint Pressure;
        }

        #endregion

        #region public abstract methods

        public abstract bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        public abstract bool BringWindowToTop(IntPtr hWnd);

        /// <param name="point">Client coordinates of the parent</param>
        /// <param name="flags">Cwp* flags</param>
        public abstract IntPtr ChildWindowFromPointEx(IntPtr hWndParent, Win32Point point, uint flags);

        public abstract bool CloseDesktop(IntPtr hDesktop);

        /// <param name="device">An adapter name, or null for the adapters themselves</param>
        public abstract bool EnumDisplayDevices(string device, uint devNum, ref DisplayDevice displayDevice, uint flags);

        /// <returns>False when the callback stopped the enumeration, or on failure</returns>
        public abstract bool EnumWindows(EnumWindowsDelegate callback, IntPtr lParam);

        public abstract IntPtr FindWindow(string className, string windowName);

        public abstract IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string className, string windowName);

        public abstract IntPtr GetAncestor(IntPtr hWnd, uint flags);

        /// <returns>The most significant bit is set while the key is down</returns>
        public abstract short GetAsyncKeyState(int virtualKey);

        /// <returns>The value the next hook returns</returns>
        public abstract IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

        /// <returns>The number of characters copied, zero on failure</returns>
        public abstract int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        /// <param name="cursorInfo">cbSize must be set by the caller</param>
        public abstract bool GetCursorInfo(out CURSORINFO cursorInfo);

        public abstract bool GetCursorPos(out Win32Point point);

        public abstract IntPtr GetDesktopWindow();

        public abstract IntPtr GetForegroundWindow();

        public abstract IntPtr GetParent(IntPtr hWnd);

        public abstract bool GetPhysicalCursorPos(ref Win32Point point);

        /// <param name="command">0x10000003 (RID_INPUT) reads the whole RAWINPUT</param>
        /// <returns>The bytes copied, or (uint)-1 on failure; with a zero data pointer the size needed is set</returns>
        public abstract uint GetRawInputData(IntPtr rawInput, uint command, IntPtr data, ref uint size, uint headerSize);

        /// <param name="command">0x20000007 (RIDI_DEVICENAME) reads the device name</param>
        public abstract uint GetRawInputDeviceInfo(IntPtr device, uint command, StringBuilder data, ref uint size);

        public abstract IntPtr GetShellWindow();

        /// <param name="index">2 (UOI_NAME) reads the object's name</param>
        public abstract bool GetUserObjectInformation(IntPtr hObject, int index, byte[] info, uint length, out uint lengthNeeded);

        public abstract IntPtr GetWindowDC(IntPtr hWnd);

        public abstract bool GetWindowInfo(IntPtr hWnd, ref WindowInformation windowInformation);

        public abstract int GetWindowLong(IntPtr hWnd, int index);

        public abstract bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        public abstract bool GetWindowRect(IntPtr hWnd, ref Win32Rect rect);

        /// <returns>The number of characters copied, zero on failure or for an empty title</returns>
        public abstract int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        /// <returns>The id of the thread that created the window</returns>
        public abstract uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        public abstract bool InitializeTouchInjection(uint maxCount, TouchFeedback feedbackMode);

        public abstract bool InjectTouchInput(int count, PointerTouchInfo[] contacts);

        public abstract bool IsProcessDpiAware();

        public abstract bool IsWindow(IntPtr hWnd);

        public abstract bool IsWindowEnabled(IntPtr hWnd);

        public abstract bool IsWindowVisible(IntPtr hWnd);

        public abstract IntPtr LoadCursorFromFile(string fileName);

        public abstract bool LockWorkStation();

        public abstract bool LogicalToPhysicalPointForPerMonitorDpi(IntPtr hWnd, ref Win32Point point);

        public abstract uint MapVirtualKey(uint code, MapVirtualKeyMapTypes mapType);

        public abstract IntPtr OpenInputDesktop(uint flags, bool inherit, uint desiredAccess);

        public abstract bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <param name="modifiers">MOD_* flags</param>
        public abstract bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint virtualKey);

        public abstract bool RegisterRawInputDevices(RawInputDevice[] devices, uint count, uint size);

        public abstract bool ReleaseDC(IntPtr hWnd, IntPtr hDc);

        /// <returns>The number of inputs inserted into the input stream</returns>
        public abstract uint SendInput(uint count, Input[] inputs, int size);

        public abstract IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public abstract IntPtr SetActiveWindow(IntPtr hWnd);

        public abstract bool SetCursorPos(int x, int y);

        public abstract IntPtr SetFocus(IntPtr hWnd);

        public abstract bool SetForegroundWindow(IntPtr hWnd);

        public abstract bool SetPhysicalCursorPos(int x, int y);

        public abstract bool SetProcessDPIAware();

        /// <summary>
        /// Replaces a system cursor; the system takes ownership of the cursor handle.
        /// </summary>
        public abstract bool SetSystemCursor(IntPtr hCursor, uint id);

        /// <summary>
        /// Makes a window let mouse input through and keeps it off the taskbar and Alt+Tab.
        /// </summary>
        public abstract void SetTransparentToolWindow(IntPtr hWnd);

        /// <summary>
        /// Same as the handle overload, for a shown WPF window.
        /// </summary>
        public abstract void SetTransparentToolWindow(System.Windows.Window window);

        /// <returns>The hook handle, zero on failure</returns>
        public abstract IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate winEventProc, uint idProcess, uint idThread, uint flags);

        /// <returns>The hook handle, zero on failure</returns>
        public abstract IntPtr SetWindowsHookEx(int hookType, HookProc hookProc, IntPtr module, uint threadId);

        public abstract bool SetWindowDisplayAffinity(IntPtr hWnd, DisplayAffinity affinity);

        /// <returns>The previous value, zero on failure</returns>
        public abstract int SetWindowLong(IntPtr hWnd, int index, int newLong);

        public abstract bool SetWindowPlacement(IntPtr hWnd, WINDOWPLACEMENT placement);

        /// <returns>Nonzero on success</returns>
        public abstract int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, uint flags);

        public abstract bool ShowWindow(IntPtr hWnd, int cmdShow);

        public abstract bool SystemParametersInfo(uint action, uint param, StringBuilder pvParam, uint winIni);

        public abstract bool SystemParametersInfo(uint action, uint param, ref int pvParam, uint winIni);

        public abstract bool SystemParametersInfo(uint action, int param, IntPtr pvParam, uint winIni);

        public abstract bool UnhookWinEvent(IntPtr hWinEventHook);

        public abstract bool UnhookWindowsHookEx(IntPtr hook);

        public abstract bool UnregisterHotKey(IntPtr hWnd, int id);

        public abstract IntPtr WindowFromPoint(Win32Point point);

        #endregion
    }
}
