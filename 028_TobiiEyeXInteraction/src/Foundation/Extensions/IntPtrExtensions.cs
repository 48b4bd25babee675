/*
 * Formats a pointer as uppercase hex with a 0x prefix, e.g. 255 gives 0xFF.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class IntPtrExtensions
    {
        public static string ToHexString(this IntPtr ptr)
        {
            return $"0x{(long)ptr:X2}";
        }
    }
}
