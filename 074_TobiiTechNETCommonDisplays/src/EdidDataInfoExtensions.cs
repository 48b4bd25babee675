/*
 * Turns a monitor's identifier bytes into a compact uppercase hex string.
 */
using System;

namespace Tobii.Tech.NETCommon.Displays
{
    public static class EdidDataInfoExtensions
    {
        public static string GetMonitorIdentifierBase64EncodedString(this EdidDataInfo edidDataInfo)
        {
            var base64EncodedMonitorIdentifier = Convert.ToBase64String(edidDataInfo.MonitorIdentifierBytes);
            var base64DecodedMonitorIdentifier = Convert.FromBase64String(base64EncodedMonitorIdentifier);
            // The Base64 encode and decode give back the same bytes, so {0x1A, 0x2B} becomes
            // "1A2B" once BitConverter's dashes are removed.
            return BitConverter.ToString(base64DecodedMonitorIdentifier).Replace("-", string.Empty);
        }
    }
}
