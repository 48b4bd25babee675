using System;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    /// <summary>
    /// Contains the bit mask values for stream types.
    /// </summary>
    [Flags]
    public enum StreamTypeBits
    {
        Gaze          = 0x0001,
        Video         = 0x0002,
        VideoCleanIr  = 0x0004,
        Presence      = 0x0008,
        /// <summary>
        /// Int32.MinValue is only the sign bit, so Unknown never overlaps the stream bits.
        /// </summary>
        Unknown       = Int32.MinValue,
    }
}
