/*
 * Finds where a separator follows the leading part of an id. Ids that start with a GUID string
 * take a fast path.
 */
using System;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.Utils
{
    public static class IdHelper
    {
        /// <summary>
        /// This is the length of a Guid in its default string form, which is 36 characters.
        /// </summary>
        public static readonly int GuidLength = Guid.NewGuid().ToString().Length;

        public static int IndexOfSeparator(string id, string separator)
        {
            if (id.IsNullOrEmpty()) return -1;

            // At the GUID position, only the separator's first character is checked. Otherwise a
            // case-insensitive search returns the first match, or -1.
            if (id.Length > GuidLength && id[GuidLength] == separator[0]) return GuidLength;

            return id.IndexOf(separator, StringComparison.OrdinalIgnoreCase);
        }
    }
}
