/*
 * Stateful attention model: configure the screens and the tracked display, feed head positions and
 * rotations separately, read the current Data, and call Reset to clear it.
 */
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    public interface IDisplayAttentionModel
    {
        void SetScreens(ScreenInformation[] screens, DisplayId trackedScreenId);
        DisplayAttentionData Data { get; }

        void AddHeadPosition(HeadPositionData position);
        void AddHeadRotation(HeadRotationData rotation);

        void Reset();
    }
}
