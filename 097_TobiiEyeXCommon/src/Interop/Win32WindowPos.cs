/*
 * Mirrors a native window-position record, holding handle, insert-after handle, position, size and
 * flags in sequential layout for marshaling.
 */
namespace Tobii.EyeX.Common.Interop
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Win32WindowPos
    {
        public IntPtr hwnd;

        public IntPtr hwndInsertAfter;

        public int x;

        public int y;

        public int cx;

        public int cy;

        public int flags;
    }
}
