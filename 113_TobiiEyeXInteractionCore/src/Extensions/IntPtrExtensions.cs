/*
 * Formats a pointer as 0x-prefixed uppercase hex of at least two digits; 255 gives 0xFF.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class IntPtrExtensions
    {
        public static string ToHexString(this IntPtr ptr)
        {
            return string.Format("0x{0:X2}", ptr.ToInt64());
        }
    }
}
