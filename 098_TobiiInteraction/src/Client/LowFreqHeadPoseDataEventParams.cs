/*
 * Plain data record for a low-frequency head-pose event, holding a timestamp, a head position and
 * three rotations, each paired with an int presence flag.
 */
using System.Runtime.InteropServices;

namespace Tobii.Interaction.Client
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi), System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct LowFreqHeadPoseDataEventParams
    {
        public double Timestamp;

        /// <summary>
        /// Presence flags are ints rather than bools, which keeps each field's size fixed at four
        /// bytes in the sequential layout.
        /// </summary>
        public int HasPosition;
        public double HeadPositionX;
        public double HeadPositionY;
        public double HeadPositionZ;

        public int HasRotationX;
        public double HeadRotationX;

        public int HasRotationY;
        public double HeadRotationY;

        public int HasRotationZ;
        public double HeadRotationZ;
    }
}
