/*
 * Builds one head-rotation stream from two head-pose streams and one low-frequency head-rotation
 * stream, in the same shape as the head-position proxy. Each source goes through a
 * TransformAvailabilityStream that maps it to HeadRotationData. The three wrappers, in the order
 * low power, primary, secondary, are combined by an AvailabilityProxyStream whose publishers and
 * availability are exposed directly. The low-frequency mapping derives a validity for each axis,
 * while head-pose messages already carry one.
 */
using System;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose
{
    /// <summary>
    /// Immutable rotation sample whose validity is tracked per axis through HeadRotationValidity
    /// rather than as one flag.
    /// </summary>
    public class HeadRotationData
    {
        public HeadRotationData(HeadRotationValidity headRotationValidity, Vector3 rotation, Timestamp timestamp)
        {
            HeadRotationValidity = headRotationValidity;
            Rotation = rotation;
            Timestamp = timestamp;
        }

        public Timestamp Timestamp { get; }

        public HeadRotationValidity HeadRotationValidity { get; }

        public Vector3 Rotation { get; }

        public override string ToString() => $"HeadRotationData{{Validity: {HeadRotationValidity}, Rotation: {Rotation}, Timestamp: {Timestamp}}}";

        /// <summary>
        /// Shared sentinel with HeadRotationValidity.InvalidXyz, a zero rotation and
        /// Timestamp.Zero.
        /// </summary>
        public static readonly HeadRotationData Invalid = new HeadRotationData(
            HeadRotationValidity.InvalidXyz,
            Vector3.Zero,
            Timestamp.Zero);
    }

    internal class HeadRotationProxyStream : IAvailabilityStream<HeadRotationData>, IDisposable
    {
        public IPublisher<HeadRotationData> Publisher => _proxyStream.Publisher;

        public IPublisher<Availability> AvailabilityPublisher => _proxyStream.AvailabilityPublisher;

        public Availability Availability => _proxyStream.Availability;

        public HeadRotationProxyStream(IAvailabilityStream<HeadPoseData> lowPowerStream, IAvailabilityStream<LowFreqHeadRotationData> primaryStream, IAvailabilityStream<HeadPoseData> secondaryStream,
            IExecutor executor, IExecutor availabilityExecutor)
        {
            _transformedLowPower = new TransformAvailabilityStream<HeadPoseData, HeadRotationData>(lowPowerStream, ToOutputData, false);
            _transformedPrimary = new TransformAvailabilityStream<LowFreqHeadRotationData, HeadRotationData>(primaryStream, ToOutputData, false);
            _transformedSecondary = new TransformAvailabilityStream<HeadPoseData, HeadRotationData>(secondaryStream, ToOutputData, false);

            _proxyStream = new AvailabilityProxyStream<HeadRotationData>(new IAvailabilityStream<HeadRotationData>[] { _transformedLowPower, _transformedPrimary, _transformedSecondary }, executor, availabilityExecutor);
        }

        /// <summary>
        /// The low-frequency message has one overall Validity, so an axis is marked Valid only when
        /// that flag is Valid and the axis value is not NaN. Example: Validity.Valid with Rotation
        /// (0.1, NaN, 0.3) gives Valid, Invalid, Valid. Any message whose Validity is not Valid
        /// gives Invalid on all three axes, whatever the numbers. The rotation vector itself is
        /// passed through unchanged, NaN included.
        /// </summary>
        private static HeadRotationData ToOutputData(LowFreqHeadRotationData message)
        {
            return new HeadRotationData(
                new HeadRotationValidity(
                    message.Validity == Validity.Valid && !double.IsNaN(message.Rotation.X) ? Validity.Valid : Validity.Invalid,
                    message.Validity == Validity.Valid && !double.IsNaN(message.Rotation.Y) ? Validity.Valid : Validity.Invalid,
                    message.Validity == Validity.Valid && !double.IsNaN(message.Rotation.Z) ? Validity.Valid : Validity.Invalid),
                message.Rotation,
                message.Timestamp);
        }

        /// <summary>
        /// Head-pose messages already carry per-axis RotationValidity, so it is copied as is, along
        /// with the rotation and timestamp.
        /// </summary>
        private static HeadRotationData ToOutputData(HeadPoseData message)
        {
            return new HeadRotationData(
                message.RotationValidity,
                message.Rotation,
                message.Timestamp);
        }

        /// <summary>
        /// Disposes the three transform wrappers created in the constructor, in creation order.
        /// </summary>
        public void Dispose()
        {
            _transformedLowPower.Dispose();
            _transformedPrimary.Dispose();
            _transformedSecondary.Dispose();
        }

        private readonly AvailabilityProxyStream<HeadRotationData> _proxyStream;
        private readonly TransformAvailabilityStream<HeadPoseData, HeadRotationData> _transformedLowPower;
        private readonly TransformAvailabilityStream<LowFreqHeadRotationData, HeadRotationData> _transformedPrimary;
        private readonly TransformAvailabilityStream<HeadPoseData, HeadRotationData> _transformedSecondary;
    }
}
