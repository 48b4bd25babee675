/*
 * Declares cdecl P/Invoke entry points into two native libraries, and adds managed overloads that
 * turn strings into StringBuilder buffers for them. Most calls map one to one, while camera
 * creation and removal come from the second library.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VCamInterfaceWrapper
{
    class Native
    {
        [DllImport("VCamInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Init();
        [DllImport("VCamInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Free();
        [DllImport("VCamInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetNumDevices();
        [DllImport("VCamInterface.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetDevicePath")]
        static extern int GetDevicePath(int index, StringBuilder devicePath, int maxLen);
        [DllImport("VCamInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyDevice();
        [DllImport("VCamInterface.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetDevice")]
        static extern int SetDevice(StringBuilder devicePath, StringBuilder propGuid);
        [DllImport("VCamInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetYUVBuffer(IntPtr data, int length);
        [DllImport("VCamInterfaceEx.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CreateVirtualCamera(int index);
        [DllImport("VCamInterfaceEx.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RemoveVirtualCamera(int index);

        /// <summary>
        /// Reads one device path into a 256-character buffer and passes that capacity as the length
        /// limit. The native status is not checked, so the result is whatever text the buffer holds
        /// afterward.
        /// </summary>
        public static string GetDevicePath(int index)
        {
            StringBuilder sb = new StringBuilder(256);
            GetDevicePath(index, sb, sb.Capacity);
            return sb.ToString();
        }

        public static bool SetDevice(string devicePath, StringBuilder propGuid)
        {
            // Copies the path into a StringBuilder to match the native signature, and only a
            // positive return counts as success.
            return SetDevice(new StringBuilder(devicePath), propGuid) > 0;
        }
    }
}
