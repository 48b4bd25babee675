using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Rewrites window ids written as negative signed 32-bit numbers into their unsigned decimal
    /// form. Non-negative ids pass through unchanged.
    /// </summary>
    internal static class WindowIdFixupUtil
    {
        /// <summary>
        /// Runs lazily as the caller enumerates. A null element throws at StartsWith.
        /// </summary>
        internal static IEnumerable<string> Fix(IEnumerable<string> windowIds)
        {
            foreach (string stringId in windowIds)
            {
                string fixed_id = stringId;
                if (fixed_id.StartsWith("-")) {  fixed_id = Fix(fixed_id);  }
                yield return fixed_id;
            }
        }

        internal static string Fix(string stringId)
        {
            // Work around .Net having a sign for uints. The native conversion (src/implementation/data_layer/wid/hwnd_to_window_id_convert.cc) says
            //
            //    ¨Window handles are defined as type HANDLE, which is declared in WinNT.h as PVOID, a pointer to void. Because window handles are tagged in
            //    the low-order bits, the leftmost bit is never set for 32-bit window handles and for 64-bit window handles on WOW64 (because these handles
            //    represent 32-bit values). Because of this, you can cast the window handle to an unsigned int or a 32-bit signed integer with no loss of
            //    precision. A hwnd is stored as a signed int32.
            //
            // We make a two's complement translation here.
            try
            {
                int signedId;
                // For example, "-1" becomes "4294967295" and "-2147483648" becomes "2147483648". A
                // string that does not parse, such as "-5000000000", is returned as is.
                if (int.TryParse(stringId, out signedId)) { stringId = ((uint) signedId).ToString(); }
            }
            catch (Exception) {}
            return stringId;
        }

        /// <summary>
        /// Non-string values, null included, are returned untouched.
        /// </summary>
        internal static object Fix(object value)
        {
            string handle = value as string;
            
            if (handle == null) { return value; }
            
            return Fix(handle);
        }
    }
}
