/*
 * Flag form of the stream types, one bit each so several can be combined; for example, Gaze |
 * Presence is 0x09.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;

    [Flags]
    public enum StreamTypeBits
    {
        Gaze = 0x01,
        Video = 0x02,
        VideoCleanIr = 0x04,
        Presence = 0x08,
        HeadPose = 0x10,
        LowFreqHeadPosition = 0x20,
        LowFreqHeadRotation = 0x40,
        FaceId = 0x80,
        MultipleFaces = 0x100,
        /// <summary>
        /// Unknown is the sign bit, 0x80000000, outside every combination of the named bits.
        /// </summary>
        Unknown = Int32.MinValue
    }
}
