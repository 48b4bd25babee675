/*
 * Reads a 32-bit integer from bytes 8 to 11 of a buffer, in the machine's byte order; a buffer
 * shorter than 12 bytes throws.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Statistics;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    internal static class EyeTrackingHelpers
    {
        public static int GetEyeTrackerExtensionDataAsInt(Byte[] data)
        {
            return BitConverter.ToInt32(data, 8);
        }
    }
}
