/*
 * Object switched among recording, replay and standard modes, advanced during replay between two
 * timestamped items, or rewound to a time.
 */
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    public interface IRecordAndReplayObject
    {
        void SetRecordingMode();

        void SetReplayMode();

        void SetStandardMode();

        void ForwardReplayTo(ITimestampedData currentItemTime, ITimestampedData nextItemTime);

        void Rewind(double time);
    }
}
