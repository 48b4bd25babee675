/*
 * Gives a GUID as 32 hex digits, with the hyphens of the default format removed.
 */
using System;

namespace Tobii.Statistics.Client.Utils
{
    public static class GuidExtensions
    {
        public static string Compact(this Guid guid)
        {
            return guid.ToString().Replace("-", "");
        }
    }
}
