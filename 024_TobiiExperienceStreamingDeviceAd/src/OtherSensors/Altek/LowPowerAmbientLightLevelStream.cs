/*
 * Supplies an ambient-light-level stream for the Altek sensor that carries no measurements. Every
 * receiver that attaches is sent one AmbientLightLevelData whose status is NotSupported.
 * Availability and its publisher come straight from the FaceInfo stream passed in, so this stream
 * reports available exactly when that stream does.
 */
using System;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using DAmbientLightLevelStatus = Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel.AmbientLightLevelStatus;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    /// <summary>
    /// A stream of ambientLightLevel data
    /// </summary>
    internal class LowPowerAmbientLightLevelStream : IAvailabilityStream<AmbientLightLevelData>
    {
        private readonly IOutboundEndpoint<AmbientLightLevelData> _outbound;
        private readonly IAvailabilityStream<FaceInfo> _faceInfoStream;

        public IPublisher<AmbientLightLevelData> Publisher => _outbound;

        public IPublisher<Availability> AvailabilityPublisher => _faceInfoStream.AvailabilityPublisher;

        public Availability Availability => _faceInfoStream.Availability;

        public LowPowerAmbientLightLevelStream(IAvailabilityStream<FaceInfo> faceInfoStream)
        {
            _faceInfoStream = faceInfoStream;
            _outbound = new OutboundEndpoint<AmbientLightLevelData>(false);
            // The first receiver and each later one get the same NotSupported message when they
            // attach. This class sends nothing else on _outbound, so that message is all a
            // receiver gets from it.
            _outbound.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(new AmbientLightLevelData
                {
                    Status = DAmbientLightLevelStatus.NotSupported
                });
            };
            _outbound.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(new AmbientLightLevelData
                {
                    Status = DAmbientLightLevelStatus.NotSupported
                });
            };
        }
    }
}
