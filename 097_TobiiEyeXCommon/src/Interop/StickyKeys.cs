/*
 * Mirrors the native sticky-keys structure, a size field followed by a flags field.
 */
namespace Tobii.EyeX.Common.Interop
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct StickyKeys
    {
        public int cbSize;

        public int dwFlags;
    }
}
