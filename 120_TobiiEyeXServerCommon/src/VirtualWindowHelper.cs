/*
 * Static checks that classify window ids and handles as virtual windows by their high bits, id
 * length, and fixed markers.
 */
using Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Server.Common
{
    public sealed class VirtualWindowHelper
    {
        public static bool IsVirtualWindow(string windowId)
        {
            ulong hwnd;
            return ulong.TryParse(windowId, out hwnd) && IsVirtualWindow(hwnd);
        }

        public static bool IsVirtualWindow(ulong hwnd)
        {
            // Example: 0x100000000 counts as virtual, while any value that fits in 32 bits does
            // not.
            return (hwnd & 0xFFFFFFFF00000000UL) != 0UL;
        }

        public static bool HasVwPrefix(string id)
        {
            return id.Contains("_VW/");
        }

        public static bool IdHasVirtualWindowLength(string id)
        {
            return id.Length > IdHelper.GuidLength;
        }

        public static bool IsVwParentId(string id)
        {
            const string vwParentIdPostfix = "_VWId";
            // The length check keeps Substring from throwing on ids shorter than the suffix.
            return id.Length >= vwParentIdPostfix.Length
                && id.Substring(id.Length - vwParentIdPostfix.Length, vwParentIdPostfix.Length) == vwParentIdPostfix;
        }
    }
}
