using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState
{
    /// <summary>
    /// The device's face id state for the enrolment handler's user. The user is set on the device
    /// before the stream is subscribed; each state updates the handler's enrolment. Available as
    /// face id is on the device; ready while the user is enrolled.
    /// </summary>
    internal class FaceIdStateStream : DeviceRawStream<FaceIdStateData>, IReadinessStream<FaceIdStateData>, IDisposable
    {
        private readonly IInternalFaceIdEnrollmentHandler _enrollmentHandler;
        private readonly OutboundEndpoint<Readiness> _outboundReadiness;

        public Readiness Readiness => new Readiness(Availability, _enrollmentHandler?.Enrolled ?? false);
        public IPublisher<Readiness> ReadinessPublisher => _outboundReadiness;

        public FaceIdStateStream(IInternalFaceIdEnrollmentHandler enrollmentHandler, ISubscriber<FaceIdStateData> subscriber)
            : base(subscriber, true, enrollmentHandler?.Available ?? false)
        {
            _enrollmentHandler = enrollmentHandler;
            _outboundReadiness = new OutboundEndpoint<Readiness>();
            _outboundReadiness.OnFirstReceiverAttached += async (sender, receiver) => await receiver.Send(Readiness);
            _outboundReadiness.OnSubsequentReceiverAttached += async (sender, receiver) => await receiver.Send(Readiness);
            if (_enrollmentHandler != null)
            {
                _enrollmentHandler.EnrolledChanged += OnEnrolledChanged;
            }
        }

        protected override void Subscribe(ISubscriber<FaceIdStateData> subscriber, Action<FaceIdStateData> onData)
        {
            if (_enrollmentHandler == null || !_enrollmentHandler.PreSubscribeAction())
            {
                return;
            }
            base.Subscribe(subscriber, onData);
        }

        protected override async Task OnDataAsync(FaceIdStateData data)
        {
            _enrollmentHandler?.UpdateEnrolled(data.Status);
            await base.OnDataAsync(data);
        }

        public void Dispose()
        {
            if (_enrollmentHandler != null)
            {
                _enrollmentHandler.EnrolledChanged -= OnEnrolledChanged;
            }
        }

        private async void OnEnrolledChanged(object sender, bool enrolled)
        {
            await _outboundReadiness.Send(Readiness);
        }
    }
}
