/*
 * Contract that is fed a starting point, attention by screen device name and head rotations.
 * Process returns a status, and Region exposes the resulting screen region.
 */
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public interface IAttentionModel
    {
        IScreenRegion Region { get; }

        IScreenRegion Begin(Vector2 point);

        void AddAttention(string attentionScreenDeviceName);

        void AddRotation(HeadRotationData headRotation);

        AttentionModelStatus Process();
    }
}
