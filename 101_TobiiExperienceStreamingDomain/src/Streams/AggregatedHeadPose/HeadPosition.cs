/*
 * Builds one head-position stream from three device sources: two head-pose streams and one
 * low-frequency head-position stream. Each source is wrapped in a TransformAvailabilityStream that
 * maps its messages to HeadPositionData. The three wrappers are handed to an
 * AvailabilityProxyStream, and this class exposes that proxy's publisher, availability publisher
 * and availability unchanged. How the proxy chooses among its sources is decided inside
 * AvailabilityProxyStream; this class only fixes their order.
 */
using System;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose
{
    /// <summary>
    /// Immutable position sample: all three values are set once in the constructor and exposed
    /// through getter-only properties.
    /// </summary>
    public class HeadPositionData
    {
        public HeadPositionData(Validity validity, Vector3 position, Timestamp timestamp)
        {
            Validity = validity;
            Position = position;
            Timestamp = timestamp;
        }

        public Timestamp Timestamp { get; }

        public Validity Validity { get; }

        public Vector3 Position { get; }

        public override string ToString() => $"HeadPositionData{{Validity: {Validity}, Position: {Position}, Timestamp: {Timestamp}}}";

        /// <summary>
        /// Shared sentinel for no position, with Validity.Invalid, the zero vector and
        /// Timestamp.Zero.
        /// </summary>
        public static readonly HeadPositionData Invalid = new HeadPositionData(
            Validity.Invalid,
            Vector3.Zero,
            Timestamp.Zero);
    }

    internal class HeadPositionProxyStream : IAvailabilityStream<HeadPositionData>, IDisposable
    {
        public IPublisher<HeadPositionData> Publisher => _proxyStream.Publisher;

        public IPublisher<Availability> AvailabilityPublisher => _proxyStream.AvailabilityPublisher;

        public Availability Availability => _proxyStream.Availability;

        public HeadPositionProxyStream(IAvailabilityStream<HeadPoseData> lowPowerStream, IAvailabilityStream<LowFreqHeadPositionData> primaryStream, IAvailabilityStream<HeadPoseData> secondaryStream,
            IExecutor executor, IExecutor availabilityExecutor)
        {
            _transformedLowPower = new TransformAvailabilityStream<HeadPoseData, HeadPositionData>(lowPowerStream, ToOutputData, false);
            _transformedPrimary = new TransformAvailabilityStream<LowFreqHeadPositionData, HeadPositionData>(primaryStream, ToOutputData, false);
            _transformedSecondary = new TransformAvailabilityStream<HeadPoseData, HeadPositionData>(secondaryStream, ToOutputData, false);

            // The array order is low power, primary, secondary; changing it changes the order in
            // which the proxy sees its sources.
            _proxyStream = new AvailabilityProxyStream<HeadPositionData>(new IAvailabilityStream<HeadPositionData>[] { _transformedLowPower, _transformedPrimary, _transformedSecondary }, executor, availabilityExecutor);
        }

        private static HeadPositionData ToOutputData(LowFreqHeadPositionData message)
        {
            return new HeadPositionData(message.Validity, message.Position, message.Timestamp);
        }

        /// <summary>
        /// Head-pose messages carry both position and rotation. Only the position half is kept,
        /// with PositionValidity as its validity and the timestamp copied unchanged.
        /// </summary>
        private static HeadPositionData ToOutputData(HeadPoseData message)
        {
            return new HeadPositionData(message.PositionValidity, message.Position, message.Timestamp);
        }

        /// <summary>
        /// Disposes the three transform wrappers made in the constructor, in the order they were
        /// created.
        /// </summary>
        public void Dispose()
        {
            _transformedLowPower.Dispose();
            _transformedPrimary.Dispose();
            _transformedSecondary.Dispose();
        }

        private readonly AvailabilityProxyStream<HeadPositionData> _proxyStream;
        private readonly TransformAvailabilityStream<HeadPoseData, HeadPositionData> _transformedLowPower;
        private readonly TransformAvailabilityStream<LowFreqHeadPositionData, HeadPositionData> _transformedPrimary;
        private readonly TransformAvailabilityStream<HeadPoseData, HeadPositionData> _transformedSecondary;
    }
}
