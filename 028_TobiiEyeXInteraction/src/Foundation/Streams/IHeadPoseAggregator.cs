/*
 * Declares a source of head data that raises full pose, position and rotation events and reports
 * which kind of head pose feed it provides.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    public interface IHeadPoseAggregator
    {
        event EventHandler<HeadPoseData> HeadPose;
        event EventHandler<AggregatedHeadPosition> HeadPosition;
        event EventHandler<AggregatedHeadRotation> HeadRotation;
        HeadPoseType HeadPoseType { get; }
        HeadPoseData HeadPoseData { get; }
    }

    public enum HeadPoseType
    {
        Regular,
        LowFrequency,
        None
    }
}
