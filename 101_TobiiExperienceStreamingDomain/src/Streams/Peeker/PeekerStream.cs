/*
 * Turns multi-face frames into peeker data and republishes them, pulling from upstream only while
 * someone listens. The first output receiver attaches the inbound endpoint to the upstream
 * publisher. Each frame then passes through PeekerModel.Process and is sent on. When the last
 * receiver leaves, the endpoint is detached and the model is reset. Availability is followed for
 * the object's whole life: the upstream availability publisher is attached in the constructor, and
 * the first availability receiver is sent the cached value at once.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.Peeker
{
    internal sealed class PeekerStream : IAvailabilityStream<PeekerData>
    {
        // Outbound endpoint.
        private readonly IOutboundEndpoint<PeekerData> _outboundEndpoint;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;

        // Inbound endpoints.
        private readonly IAvailabilityStream<MultiFaceData> _multiFaceStream;
        private readonly InboundEndpoint<MultiFaceData> _multiFaceEndpoint;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;

        // Model.
        private readonly PeekerModel _peekerModel;

        public IPublisher<PeekerData> Publisher => _outboundEndpoint;

        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        /// <summary>
        /// Reports unavailable until upstream reports otherwise.
        /// </summary>
        public Availability Availability { get; private set; } = new Availability(false);


        public PeekerStream(IAvailabilityStream<MultiFaceData> multiFaceStream, [NotNull] ITimerFactory timerFactory)
        {
            // Input.
            _multiFaceStream = multiFaceStream;
            _multiFaceEndpoint = new InboundEndpoint<MultiFaceData>(new DirectInvocationExecutor(null), Handle);

            _availabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(null), HandleAvailability);

            // Outbound endpoint.
            _outboundEndpoint = new OutboundEndpoint<PeekerData>(true);
            _outboundEndpoint.OnFirstReceiverAttached += async (sender, args) => await Start();
            _outboundEndpoint.OnLastReceiverDetached += (sender, args) => Stop();

            _outboundAvailability = new OutboundEndpoint<Availability>(true);
            _outboundAvailability.OnFirstReceiverAttached += async (sender, args) => await _outboundAvailability.Send(Availability);

            // Attach inbound endpoints.
            _multiFaceStream.AvailabilityPublisher.Attach(_availabilityEndpoint);

            // Frames reach the model only after a receiver attaches and triggers Start, so
            // building it after the wiring is enough.
            _peekerModel = new PeekerModel(timerFactory, new FacesJumpedHelper());
            _peekerModel.ExitCollaborationStateTimeout = TimeSpan.FromSeconds(3);

        }

        private async Task HandleAvailability(Availability availability)
        {
            // Skips resending when the upstream availability equals the cached one.
            if (_multiFaceStream.Availability == this.Availability)
            {
                return;
            }
            // Caches a new instance built from the upstream Available flag rather than keeping the
            // passed object.
            this.Availability = new Availability(_multiFaceStream.Availability.Available);
            await _outboundAvailability.Send(availability);
        }
        private async Task Handle(MultiFaceData faceData)
        {
            PeekerData peekerData = _peekerModel.Process(faceData);
            await _outboundEndpoint.Send(peekerData);
        }

        private async Task Start()
        {
            await _multiFaceStream.Publisher.Attach(_multiFaceEndpoint);
        }

        private void Stop()
        {
            _multiFaceStream.Publisher.Detach(_multiFaceEndpoint);
            // Resetting here makes the next Start begin from fresh model state.
            _peekerModel.Reset();
        }
    }
}
