using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    /// <summary>
    /// Convert any C# struct in the equivalent IntPtr. 
    /// DON'T FORGET TO DISPOSE THE OBJECT AFTER END OF USE. 
    /// For struct limits, please see MSDN LayoutKind, StructLayout or MarshalAs.
    /// </summary>
    /// <typeparam name="T">Struct Type</typeparam>
    public sealed class NativeMemoryStruct<T> : IDisposable where T : struct
    {
        /// <summary>
        /// Copies the struct into unmanaged memory and tells the GC about the extra size so that
        /// collection is scheduled with it in mind.
        /// </summary>
        public NativeMemoryStruct(ref T data)
        {
            this.SizeBytes = Marshal.SizeOf(data);
            this.Pointer = Marshal.AllocHGlobal(this.SizeBytes);
            Marshal.StructureToPtr(data, this.Pointer, false);
            System.GC.AddMemoryPressure(this.SizeBytes);
        }

        public IntPtr Pointer { get; private set; }

        public int SizeBytes { get; }

        /// <summary>
        /// Dispose can be called again safely: once the pointer is zero, nothing is freed and the
        /// memory-pressure count is not reduced a second time.
        /// </summary>
        public void Dispose()
        {
            if (this.Pointer == IntPtr.Zero)
            {
                return;
            }

            Marshal.FreeHGlobal(this.Pointer);
            this.Pointer = IntPtr.Zero;
            System.GC.RemoveMemoryPressure(this.SizeBytes);
        }
    }
}
