/*
 * Declares delegates that native code can call using the C calling convention, plus the struct
 * passed by value to the clean IR callback.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.StreamEngine.Net
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CleanIRCallback(CleanIRData data);

    public struct CleanIRData
    {
        public long TimestampUs;

        public int BitsPerPixel;

        public int PaddingPerPixel;

        public int Width;

        public int Height;

        /// <summary>
        /// Unmanaged pointer, so its bytes can only be read through Marshal or unsafe code.
        /// </summary>
        public IntPtr Data;

        public byte Illuminated;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DigitalSyncportDataCallback(int signal, long timestampTrackerUs, long timestampSystemUs);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OutputFrequencyReceiver(float outputFrequency);
}
