/*
 * Base for the driver commands: each stores a device handle and turns a FunctionCode into a full
 * Windows I/O control code once, in the constructor, so subclasses only pass both to
 * DeviceIoControl. The control code packs a fixed device type, buffered method and any-access
 * value around the function number, following the CTL_CODE layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public abstract class DriverCommandBase
    {
        protected readonly SafeHandle Handle;
        protected readonly uint FunctionControlCode;

        protected DriverCommandBase(SafeHandle handle, FunctionCode code)
        {
            this.Handle = handle;
            // Computed once per command object; for example Flush (4081) becomes (0xB << 16) |
            // (4081 << 2) = 0x000B3FC4.
            this.FunctionControlCode = CtlCode((uint)code);
        }

        protected const uint FileDeviceKeyboard = 0x0000000b;

        private static UInt32 CtlCode(UInt32 function)
        {
            return CtlCode(FileDeviceKeyboard, function, MethodBuffered, FileAnyAccess);
        }

        protected const UInt32 MethodBuffered = 0;
        protected const UInt32 FileAnyAccess = 0;

        private static UInt32 CtlCode(UInt32 deviceType, UInt32 function, UInt32 method, UInt32 access)
        {
            // CTL_CODE bit layout: device type from bit 16 up, access in bits 14-15, function in
            // bits 2-13, method in bits 0-1. A function number above 4095 would spill into the
            // access bits.
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }

        protected static class Native
        {
            /// <summary>
            /// Two overloads of the same export: the pointer one takes a packed NativeOverlapped
            /// for asynchronous requests, the IntPtr one is called with IntPtr.Zero for synchronous
            /// requests.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern unsafe bool DeviceIoControl(SafeHandle hDevice, uint dwIoControlCode,
                IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned,
                NativeOverlapped* lpOverlapped);

            [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DeviceIoControl(SafeHandle hDevice, uint dwIoControlCode,
                IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned,
                IntPtr lpOverlapped);
            }
    }
}
