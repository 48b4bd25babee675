using System;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Input.RawInput
{
    /// <summary>
    /// The native RAWINPUT struct as read for a WM_INPUT message; of the device data only the mouse
    /// form is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputRecord
    {
        public RawInputHeader Header;
        public RawInputDeviceData Data;
    }

    /// <summary>
    /// The native RAWINPUTHEADER struct. A zero device handle marks input that no device produced.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputHeader
    {
        public uint Type;
        public uint Size;
        public IntPtr DeviceHandle;
        public IntPtr WParam;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct RawInputDeviceData
    {
        [FieldOffset(0)]
        public User32Facade.RawMouse Mouse;
    }
}
