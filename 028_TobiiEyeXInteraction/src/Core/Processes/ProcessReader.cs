using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.Core.Processes
{
    /// <summary>
    /// Reads memory in another process.
    /// </summary>
    internal class ProcessReader
    {
        /// <summary>
        /// Layout of the process parameters block as seen by a 32-bit process; only the listed
        /// fields are mapped, so the struct is read by offset and nothing between them is
        /// meaningful.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParameters32
        {
            /// <summary>
            /// Offsets here assume 4-byte pointers; reading a 64-bit target through this layout
            /// would place every field wrong.
            /// </summary>
            [FieldOffset(0x24)]
            public ProcessReader.CurDir CurrentDirectory;

            [FieldOffset(0x30)]
            public ProcessReader.UnicodeStringBuffer DllPath;

            [FieldOffset(0x38)]
            public ProcessReader.UnicodeStringBuffer ImagePathName;

            [FieldOffset(0x40)]
            public ProcessReader.UnicodeStringBuffer CommandLine;
        }

        /// <summary>
        /// Same block for a 64-bit target read from a 64-bit process, where IntPtr is 8 bytes and
        /// offsets grow accordingly.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParameters64
        {
            [FieldOffset(0x38)]
            public ProcessReader.CurDir CurrentDirectory;

            [FieldOffset(0x50)]
            public ProcessReader.UnicodeStringBuffer DllPath;

            [FieldOffset(0x60)]
            public ProcessReader.UnicodeStringBuffer ImagePathName;

            [FieldOffset(0x70)]
            public ProcessReader.UnicodeStringBuffer CommandLine;
        }


        /// <summary>
        /// Used when this process runs under WoW64 but the target is 64-bit: offsets match the
        /// 64-bit layout while pointers are held as ulong, because IntPtr is only 4 bytes here.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParametersWow64
        {
            [FieldOffset(0x38)]
            public ProcessReader.CurDir64 CurrentDirectory;

            [FieldOffset(0x50)]
            public ProcessReader.UnicodeStringBuffer64 DllPath;

            [FieldOffset(0x60)]
            public ProcessReader.UnicodeStringBuffer64 ImagePathName;

            [FieldOffset(0x70)]
            public ProcessReader.UnicodeStringBuffer64 CommandLine;
        }

        /// <summary>
        /// <para>The NtReadVirtualMemory routine reads memory in the specified process. This symbol is exported by Ntdll.dll.</para>
        /// </summary>
        /// <param name="processHandle"><para>Specifies a valid open handle to a process object.</para></param>
        /// <param name="baseAddress"><para>Points to the base address in the specified process to be read.</para></param>
        /// <param name="buffer"><para>Points to a buffer that receives the contents from the address space of the specified process.</para></param>
        /// <param name="bufferSize"><para>Specifies the number of bytes to be read into the buffer from the specified process.</para></param>
        /// <param name="returnLength"><para>Optional. Points to a variable that receives the number of bytes transferred into the specified buffer. If NumberOfBytesToRead is zero, NtReadVirtualMemory returns success and stores zero in BytesRead.</para></param>
        /// <returns><para>NtReadVirtualMemory returns an NTSTATUS success or error code. </para></returns>
        [DllImport("ntdll.dll")]
        private static extern int NtReadVirtualMemory(
            [In] IntPtr processHandle,
            [In, Optional] IntPtr baseAddress,
            [In] IntPtr buffer,
            [In] IntPtr bufferSize,
            [Out, Optional] out IntPtr returnLength);

        /// <summary>
        /// <para>This API is only available to WoW64 processes.</para>
        /// <para>The NtWow64ReadVirtualMemory64 routine reads data from the address space of the specified process. This symbol is exported by Ntdll.dll.</para>
        /// </summary>
        /// <param name="processHandle"><para>Specifies a valid open handle to a process object. The handle must have PROCESS_VM_READ access right.</para></param>
        /// <param name="baseAddress"><para>Points to the 64-bit base address in the specified process to be read.</para></param>
        /// <param name="buffer"><para>Points to a 64-bit buffer that receives the contents from the address space of the specified process.</para></param>
        /// <param name="bufferSize"><para>Specifies the number of bytes to be read into the buffer from the specified process.</para></param>
        /// <param name="returnLength"><para>Points to a variable that receives the number of bytes transferred into the specified buffer. This parameter is optional. If NumberOfBytesToRead is zero, the NtWow64ReadVirtualMemory64 function returns success and stores zero in BytesRead.</para></param>
        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(
            [In] IntPtr processHandle,
            [In] ulong baseAddress,
            ref ulong buffer,
            [In] long bufferSize,
            [Out] out long returnLength);

        /// <summary>
        /// <para>This API is only available to WoW64 processes.</para>
        /// <para>The NtWow64ReadVirtualMemory64 routine reads data from the address space of the specified process. This symbol is exported by Ntdll.dll.</para>
        /// </summary>
        /// <param name="processHandle"><para>Specifies a valid open handle to a process object. The handle must have PROCESS_VM_READ access right.</para></param>
        /// <param name="baseAddress"><para>Points to the 64-bit base address in the specified process to be read.</para></param>
        /// <param name="buffer"><para>Points to a 64-bit buffer that receives the contents from the address space of the specified process.</para></param>
        /// <param name="bufferSize"><para>Specifies the number of bytes to be read into the buffer from the specified process.</para></param>
        /// <param name="returnLength"><para>Points to a variable that receives the number of bytes transferred into the specified buffer. This parameter is optional. If NumberOfBytesToRead is zero, the NtWow64ReadVirtualMemory64 function returns success and stores zero in BytesRead.</para></param>
        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(
           [In] IntPtr processHandle,
           [In] ulong baseAddress,
           ref UserProcessParametersWow64 buffer,
           [In] long bufferSize,
           [Out] IntPtr returnLength);


        /// <summary>
        /// <para>This API is only available to WoW64 processes.</para>
        /// <para>The NtWow64ReadVirtualMemory64 routine reads data from the address space of the specified process. This symbol is exported by Ntdll.dll.</para>
        /// </summary>
        /// <param name="processHandle"><para>Specifies a valid open handle to a process object. The handle must have PROCESS_VM_READ access right.</para></param>
        /// <param name="baseAddress"><para>Points to the 64-bit base address in the specified process to be read.</para></param>
        /// <param name="buffer"><para>Points to a 64-bit buffer that receives the contents from the address space of the specified process.</para></param>
        /// <param name="bufferSize"><para>Specifies the number of bytes to be read into the buffer from the specified process.</para></param>
        /// <param name="returnLength"><para>Points to a variable that receives the number of bytes transferred into the specified buffer. This parameter is optional. If NumberOfBytesToRead is zero, the NtWow64ReadVirtualMemory64 function returns success and stores zero in BytesRead.</para></param>
        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(
           [In] IntPtr processHandle,
           [In] ulong baseAddress,
           [MarshalAs(UnmanagedType.LPWStr)] string lpBuffer,
           [In] long bufferSize,
           [Out] IntPtr returnLength);



        /// <summary>
        /// Field order and sizes must mirror the native layout, since ReadStruct copies raw bytes
        /// into this type.
        /// </summary>
        internal struct CurDir
        {
            public UnicodeStringBuffer DosPath;
            public IntPtr Handle;
        }

        internal struct CurDir64
        {
            public UnicodeStringBuffer64 DosPath;
            public ulong Handle;
        }

        /// <summary>
        /// Length is in bytes, not characters, and excludes any terminator; ReadString relies on
        /// this and halves it.
        /// </summary>
        internal struct UnicodeStringBuffer
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// 64-bit pointer kept as ulong so a 32-bit process can hold an address from a 64-bit
        /// target.
        /// </summary>
        internal struct UnicodeStringBuffer64
        {
            public ushort Length;
            public ushort MaximumLength;
            public ulong Buffer;
        }

        private readonly IntPtr _processHandle;

        /// <summary>
        /// The handle is not owned or closed here; the caller keeps it open for the reader's
        /// lifetime and needs read access to the target's memory.
        /// </summary>
        internal ProcessReader(IntPtr processHandle)
        {
            _processHandle = processHandle;
        }

        /// <summary>
        /// Any non-zero status is treated as failure and thrown as Win32Exception; the returned
        /// count may be less than length and callers here do not check it.
        /// </summary>
        public int ReadIntoBuffer(IntPtr baseAddress, IntPtr buffer, int length)
        {
            IntPtr bytesRead;
            var ret = NtReadVirtualMemory(_processHandle, baseAddress, buffer, new IntPtr(length), out bytesRead);
            if (ret != 0)
                throw new System.ComponentModel.Win32Exception(ret);

            return bytesRead.ToInt32();
        }

        /// <summary>
        /// Only usable from a WoW64 process; reads at most 8 bytes since the buffer is a single
        /// ulong.
        /// </summary>
        public int ReadIntoBufferWow64(ulong baseAddress, ref ulong buffer, int length)
        {
            long bytesRead;
            var ret = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, ref buffer, length, out bytesRead);
            if (ret != 0)
                throw new System.ComponentModel.Win32Exception(ret);

            return (int)bytesRead;
        }

        /// <summary>
        /// Reads a pointer of this process's size, so it fits only targets with the same bitness.
        /// </summary>
        public IntPtr ReadPtr(IntPtr baseAddress)
        {
            // The unmanaged buffer is freed even if the read throws.
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                this.ReadIntoBuffer(baseAddress, buffer, IntPtr.Size);

                return System.Runtime.InteropServices.Marshal.ReadIntPtr(buffer);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Reads an 8-byte pointer from a 64-bit target through the WoW64 entry point.
        /// </summary>
        public ulong ReadPtrWow64(ulong baseAddress)
        {
            ulong buffer = 0;

            this.ReadIntoBufferWow64(baseAddress, ref buffer, Marshal.SizeOf(buffer));
            return buffer;
        }

        public string ReadString(UnicodeStringBuffer unicodeStringBuffer)
        {
            return ReadString(unicodeStringBuffer.Buffer, unicodeStringBuffer.Length);
        }

        /// <summary>
        /// lengthInBytes must be even for UTF-16; an odd count drops the last byte. Example: 10
        /// bytes give 5 characters.
        /// </summary>
        public string ReadString(IntPtr baseAddress, int lengthInBytes)
        {
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(lengthInBytes);
            try
            {
                this.ReadIntoBuffer(baseAddress, buffer, lengthInBytes);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(buffer, lengthInBytes / 2);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        public string ReadStringWow64(UnicodeStringBuffer64 unicodeStringBuffer)
        {
            return ReadStringWow64(unicodeStringBuffer.Buffer, unicodeStringBuffer.Length);
        }
        public string ReadStringWow64(ulong baseAddress, int lengthInBytes)
        {
            // The native call writes directly into this string's character storage, so it is sized
            // first to hold lengthInBytes / 2 characters.
            string result = new string('\0', lengthInBytes / 2);

            var ret = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, result, lengthInBytes, IntPtr.Zero);

            if (ret != 0)
                throw new System.ComponentModel.Win32Exception(ret);

            return result;
        }

        /// <summary>
        /// T must be a blittable or marshalable struct whose layout matches the target's memory
        /// exactly.
        /// </summary>
        public T ReadStruct<T>(IntPtr baseAddress)
        {
            int size = Marshal.SizeOf(typeof(T));

            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                ReadIntoBuffer(baseAddress, buffer, size);

                return (T)System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The whole struct, from offset 0 up to the end of CommandLine, is read in one call into
        /// the managed value.
        /// </summary>
        public UserProcessParametersWow64 ReadProcessParameterWow64(ulong baseAddress)
        {
            UserProcessParametersWow64 result = new UserProcessParametersWow64();


            var ret = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, ref result, Marshal.SizeOf(typeof(UserProcessParametersWow64)), IntPtr.Zero);

            if (ret != 0)
                throw new System.ComponentModel.Win32Exception(ret);


            return result;
        }
    }
}
