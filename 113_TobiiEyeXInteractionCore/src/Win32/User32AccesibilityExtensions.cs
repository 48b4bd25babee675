/*
 * Reads and writes the system sticky-keys settings through SystemParametersInfo, marshalling a
 * StickyKeys structure into unmanaged memory that is allocated per call and freed in a finally
 * block even if the call throws.
 */
using System.Runtime.InteropServices;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    public static class User32AccesibilityExtensions
    {
        private const uint SPI_GETSTICKYKEYS = 58;
        private const uint SPI_SETSTICKYKEYS = 59;
        /// <summary>
        /// Asks Windows to broadcast the setting change after the write.
        /// </summary>
        private const uint SPIF_SENDCHANGE = 2;

        public static void SetStickyFlags(this User32Facade instance, StickyKeyFlags disableFlags)
        {
            // cbSize must hold the structure size for Windows to accept it; dwFlags becomes the
            // complete new flag set, not a mask of flags to clear.
            var sk = new StickyKeys
            {
                cbSize = Marshal.SizeOf(typeof(StickyKeys)),
                dwFlags = (int)disableFlags,
            };

            var lpvparam = Marshal.AllocHGlobal(sk.cbSize);
            try
            {
                Marshal.StructureToPtr(sk, lpvparam, false);
                instance.SystemParametersInfo(SPI_SETSTICKYKEYS,
                    sk.cbSize,
                    lpvparam,
                    SPIF_SENDCHANGE);
            }
            finally
            {
                Marshal.FreeHGlobal(lpvparam);
            }
        }

        public static int GetStickyKeyFlags(this User32Facade instance)
        {
            var sk = new StickyKeys { cbSize = Marshal.SizeOf(typeof(StickyKeys)) };

            var lpvParam = Marshal.AllocHGlobal(sk.cbSize);
            try
            {
                Marshal.StructureToPtr(sk, lpvParam, false);
                instance.SystemParametersInfo(SPI_GETSTICKYKEYS,
                    sk.cbSize,
                    lpvParam,
                    0);

                // Copies the structure Windows filled back into managed memory before the buffer
                // is freed.
                sk = (StickyKeys)Marshal.PtrToStructure(lpvParam, typeof(StickyKeys));
            }
            finally
            {
                Marshal.FreeHGlobal(lpvParam);
            }
            return sk.dwFlags;
        }
    }
}
