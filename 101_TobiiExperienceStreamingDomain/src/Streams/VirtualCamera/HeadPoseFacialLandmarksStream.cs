/*
 * Merges the head position and head rotation streams into one stream of facial landmark frames.
 * Subscriptions to both inputs exist only while this stream's publisher has receivers. Each input
 * message replaces the latest value of its kind. Once both kinds have been seen, each message
 * publishes a frame that pairs the latest position with the latest rotation. Availability is the
 * logical AND of both inputs, sent only on change and to each new availability receiver.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    public class HeadPoseFacialLandmarksStream : IAvailabilityStream<FacialLandmarksData>
    {
        private readonly IAvailabilityStream<HeadPositionData> _headPositionStream;
        private readonly IAvailabilityStream<HeadRotationData> _headRotationStream;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        private readonly OutboundEndpoint<FacialLandmarksData> _outbound;

        private readonly IReceiver<HeadPositionData> _headPositionStreamEndpoint;
        private readonly InboundEndpoint<HeadRotationData> _headRotationStreamEndpoint;

        /// <summary>
        /// Both start null and are not cleared by Stop, so after a restart one new message can be
        /// paired with a value received before the stop.
        /// </summary>
        private HeadPositionData _lastHeadPositionData = null;
        private HeadRotationData _lastHeadRotationData = null;

        public IPublisher<FacialLandmarksData> Publisher => _outbound;
        public Availability Availability { get; private set; }
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        public HeadPoseFacialLandmarksStream(
            IAvailabilityStream<HeadPositionData> headPositionStream,
            IAvailabilityStream<HeadRotationData> headRotationStream,
            IExecutor executor,
            IExecutor availabilityExecutor)
        {
            _headPositionStream = headPositionStream;
            _headRotationStream = headRotationStream;
            // Both inputs use the same executor, and the overloaded Handle is picked by message
            // type.
            _headPositionStreamEndpoint = new InboundEndpoint<HeadPositionData>(executor, Handle);
            _headRotationStreamEndpoint = new InboundEndpoint<HeadRotationData>(executor, Handle);
            _outbound = new OutboundEndpoint<FacialLandmarksData>(false);
            _outbound.OnFirstReceiverAttached += async (sender, args) => { await Start(); };
            _outbound.OnLastReceiverDetached += (sender, args) => Stop();

            _outboundAvailability = new OutboundEndpoint<Availability>(false);
            
            _outboundAvailability.OnFirstReceiverAttached += async (sender, receiver) 
                => await receiver.Send(Availability);
            
            _outboundAvailability.OnSubsequentReceiverAttached += async (sender, receiver) 
                => await receiver.Send(Availability);

            // Available only when both inputs are available.
            Availability = new Availability(headPositionStream.Availability.Available && headRotationStream.Availability.Available);
            // One receiver listens to both availability publishers, so a change in either one
            // triggers the same recompute.
            var innerAvailabilityStreamReceiver = new InboundEndpoint<Availability>(availabilityExecutor, Handle);
            headPositionStream.AvailabilityPublisher.Attach(innerAvailabilityStreamReceiver);
            headRotationStream.AvailabilityPublisher.Attach(innerAvailabilityStreamReceiver);
        }
        
        private void Stop()
        {
            this.LogDebug("Stopping head pose facial landmarks stream");
            _headPositionStream.Publisher.Detach(_headPositionStreamEndpoint);
            _headRotationStream.Publisher.Detach(_headRotationStreamEndpoint);
        }

        private async Task Start()
        {
            this.LogDebug("Starting head pose facial landmarks stream");
            await _headPositionStream.Publisher.Attach(_headPositionStreamEndpoint);
            await _headRotationStream.Publisher.Attach(_headRotationStreamEndpoint);
        }

        private async Task Handle(HeadPositionData data)
        {
            _lastHeadPositionData = data;
            await ProcessData();
        }

        private async Task Handle(HeadRotationData data)
        {
            _lastHeadRotationData = data;
            await ProcessData();
        }

        private async Task ProcessData()
        {
            // Nothing is published until at least one position and one rotation have arrived.
            if (_lastHeadPositionData == null || _lastHeadRotationData == null)
            {
                return;
            }

            // Every input message emits a frame, so the output rate is the sum of both input
            // rates. The frame is Valid only when position validity is Valid and rotation
            // IsValidXyz is true. For example, a valid position with an invalid rotation gives
            // Invalid.
            await _outbound.Send(new FacialLandmarksData
            {
                Validity = _lastHeadPositionData.Validity == Device.Validity.Valid && _lastHeadRotationData.HeadRotationValidity.IsValidXyz ? Device.Validity.Valid : Device.Validity.Invalid,
                Position = _lastHeadPositionData.Position,
                Rotation = _lastHeadRotationData.Rotation
            });
        }

        private async Task Handle(Availability availability)
        {
            // The argument is ignored and the value is recomputed from both inputs' current
            // availability.
            var newValue = _headPositionStream.Availability.Available && _headRotationStream.Availability.Available;

            // If the combined value is unchanged, nothing is sent.
            if (newValue == Availability.Available)
            {
                return;
            }

            Availability = new Availability(newValue);
            await _outboundAvailability.Send(Availability);
        }
    }
}
