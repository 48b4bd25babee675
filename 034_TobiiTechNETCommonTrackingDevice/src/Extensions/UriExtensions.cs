/*
 * Turns a URI into a tracker URI string with one trailing slash removed; a null URI gives an empty
 * string.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.Extensions
{
    public static class UriExtensions
    {
        public static string ToTrackerUriString(this Uri uri)
        {
            string urlString = uri?.ToString() ?? string.Empty;
            if (urlString.EndsWith("/"))
            {
                urlString = urlString.Substring(0, urlString.Length - 1);
            }

            return urlString;
        }
    }
}
