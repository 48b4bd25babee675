/*
 * Sends SPI calls to a native MPSSE library, picking the 32-bit or 64-bit DLL on every call from
 * Utils.NativeArchitecture. Each public method is a switch that passes its arguments unchanged to
 * the matching extern in the nested X86 or X64 class and returns the native FtResult. Any other
 * architecture throws PlatformNotSupportedException, and non-Windows hosts throw from Utils before
 * the switch is reached. A channel handle comes out of SPI_OpenChannel and is passed back into the
 * init, chip-select, read, write and close calls. The two nested classes differ only in the DLL
 * path, and DllImport loads a library only when one of its functions is first called, so the
 * unused DLL is never loaded.
 */
using System;
using System.Runtime.InteropServices;
using LibMpsseWrapper.Types;

namespace LibMpsseWrapper;

public static class LibMpsseSpi
{
    /// <summary>
    /// Fills numChannels from the native library; the out value is whatever the native call wrote.
    /// </summary>
    public static FtResult SPI_GetNumChannels(out int numChannels)
    {
        // The property is re-read on every call, so the Windows check and the architecture check
        // happen each time rather than once at startup.
        switch (Utils.NativeArchitecture)
        {
            case Architecture.X86:
                return LibMpsseSpi_X86.SPI_GetNumChannels(out numChannels);
            case Architecture.X64:
                return LibMpsseSpi_X64.SPI_GetNumChannels(out numChannels);
            default:
                // Arm, Arm64 and any other architecture have no DLL here, so the call fails before
                // any native library is loaded.
                throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// Opens the channel at index and returns its native handle as an IntPtr; the caller keeps this
    /// handle and passes it to all later calls on that channel.
    /// </summary>
    public static FtResult SPI_OpenChannel(int index, out IntPtr handle)
    {
        switch (Utils.NativeArchitecture)
        {
            case Architecture.X86:
                return LibMpsseSpi_X86.SPI_OpenChannel(index, out handle);
            case Architecture.X64:
                return LibMpsseSpi_X64.SPI_OpenChannel(index, out handle);
            default:
                throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// The config is passed by ref so the native side receives the struct's address; the field
    /// layout of FtChannelConfig must match what the native function expects.
    /// </summary>
    public static FtResult SPI_InitChannel(IntPtr handle, ref FtChannelConfig config)
    {
        switch (Utils.NativeArchitecture)
        {
            case Architecture.X86:
                return LibMpsseSpi_X86.SPI_InitChannel(handle, ref config);
            case Architecture.X64:
                return LibMpsseSpi_X64.SPI_InitChannel(handle, ref config);
            default:
                throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// Closes the channel; after this the handle should not be passed to any other method here.
    /// </summary>
    public static FtResult SPI_CloseChannel(IntPtr handle)
    {
        switch (Utils.NativeArchitecture)
        {
            case Architecture.X86:
                return LibMpsseSpi_X86.SPI_CloseChannel(handle);
            case Architecture.X64:
                return LibMpsseSpi_X64.SPI_CloseChannel(handle);
            default:
                throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// The value byte is passed through untouched; this wrapper gives it no meaning.
    /// </summary>
    public static FtResult SPI_ToggleCS(IntPtr handle, byte value)
    {
        switch (Utils.NativeArchitecture)
        {
            case Architecture.X86:
                return LibMpsseSpi_X86.SPI_ToggleCS(handle, value);
            case Architecture.X64:
                return LibMpsseSpi_X64.SPI_ToggleCS(handle, value);
            default:
                throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// The buffer is a raw pointer, so the caller must supply unmanaged or pinned memory that can
    /// hold sizeToTransfer units (bytes under SizeInBytes). sizeTransfered reports how many units
    /// were actually moved.
    /// </summary>
    public static FtResult SPI_Read(IntPtr handle, IntPtr buffer, int sizeToTransfer, out int sizeTransfered, FtSpiTransferOptions options)
    {
        switch (Utils.NativeArchitecture)
        {
            case Architecture.X86:
                return LibMpsseSpi_X86.SPI_Read(handle, buffer, sizeToTransfer, out sizeTransfered, options);
            case Architecture.X64:
                return LibMpsseSpi_X64.SPI_Read(handle, buffer, sizeToTransfer, out sizeTransfered, options);
            default:
                throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// Unlike SPI_Read, this takes a managed byte array and lets the marshaller pass its address,
    /// so sizeToTransfer should not exceed buffer.Length.
    /// </summary>
    public static FtResult SPI_Write(IntPtr handle, byte[] buffer, int sizeToTransfer, out int sizeTransfered, FtSpiTransferOptions options)
    {
        switch (Utils.NativeArchitecture)
        {
            case Architecture.X86:
                return LibMpsseSpi_X86.SPI_Write(handle, buffer, sizeToTransfer, out sizeTransfered, options);
            case Architecture.X64:
                return LibMpsseSpi_X64.SPI_Write(handle, buffer, sizeToTransfer, out sizeTransfered, options);
            default:
                throw new PlatformNotSupportedException();
        }
    }

    /// <summary>
    /// Holds the 64-bit bindings; its DllName points into an x64 subfolder, so the 64-bit binary
    /// has to be deployed there.
    /// </summary>
    static class LibMpsseSpi_X64
    {
        const string DllName = @"x64\libBritezaMPSSE.dll";

        /// <summary>
        /// Cdecl must match the native exports or the stack is left unbalanced; SetLastError lets
        /// callers read the Win32 error through Marshal.GetLastWin32Error after a failure.
        /// </summary>
        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_GetNumChannels(out int numChannels);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_OpenChannel(int index, out IntPtr handle);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_InitChannel(IntPtr handle, ref FtChannelConfig config);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_CloseChannel(IntPtr handle);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_ToggleCS(IntPtr handle, byte value);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_Read(IntPtr handle, IntPtr buffer, int sizeToTransfer, out int sizeTransfered, FtSpiTransferOptions options);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_Write(IntPtr handle, byte[] buffer, int sizeToTransfer, out int sizeTransfered, FtSpiTransferOptions options);
    }

    /// <summary>
    /// Mirrors LibMpsseSpi_X64 signature for signature, so the dispatcher can forward the same
    /// arguments to either class.
    /// </summary>
    static class LibMpsseSpi_X86
    {
        /// <summary>
        /// Loaded only by 32-bit processes, from the x86 subfolder.
        /// </summary>
        const string DllName = @"x86\libBritezaMPSSE.dll";

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_GetNumChannels(out int numChannels);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_OpenChannel(int index, out IntPtr handle);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_InitChannel(IntPtr handle, ref FtChannelConfig config);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_CloseChannel(IntPtr handle);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_ToggleCS(IntPtr handle, byte value);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_Read(IntPtr handle, IntPtr buffer, int sizeToTransfer, out int sizeTransfered, FtSpiTransferOptions options);

        [DllImport(DllName, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern FtResult SPI_Write(IntPtr handle, byte[] buffer, int sizeToTransfer, out int sizeTransfered, FtSpiTransferOptions options);
    }
}
