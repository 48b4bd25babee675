using System.Collections.Generic;
using SYNCTRLLib;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.CWrapper
{
    /// <summary>
    /// Reads the fingers of the packet group the device control last loaded.
    /// </summary>
    public static class SynapticsPacketReader
    {
        public static IReadOnlyList<SynFingerPacket> ReadFingers(SynGroupCtrl group, int maxFingers)
        {
            var count = System.Math.Min(group.FingerCount, maxFingers);
            var fingers = new SynFingerPacket[count];
            for (var i = 0; i < count; i++)
            {
                fingers[i] = group.GetFinger(i);
            }
            return fingers;
        }
    }
}
