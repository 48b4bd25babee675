/*
 * Copies a struct into a block of unmanaged memory and frees it on Dispose, reporting its size to
 * the GC as memory pressure meanwhile.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    public sealed class NativeMemoryStruct<T> : IDisposable where T : struct
    {
        public NativeMemoryStruct(ref T data)
        {
            SizeBytes = Marshal.SizeOf(data);
            Pointer = Marshal.AllocHGlobal(SizeBytes);
            Marshal.StructureToPtr(data, Pointer, false);

            GC.AddMemoryPressure(SizeBytes);
        }

        public IntPtr Pointer { get; private set; }

        public int SizeBytes { get; }

        public void Dispose()
        {
            // The pointer is zeroed after freeing, so a second Dispose neither frees twice nor
            // removes the pressure twice.
            if (Pointer == IntPtr.Zero)
            {
                return;
            }

            Marshal.FreeHGlobal(Pointer);
            Pointer = IntPtr.Zero;

            GC.RemoveMemoryPressure(SizeBytes);
        }
    }
}
