/*
 * Derives peeker data from the multi face stream. The constructor obtains a multi face
 * subscription from the stream manager and builds a PeekerModel with a timer factory and a
 * FacesJumpedHelper. It also hooks the stream settings so that a new exit collaboration state
 * timeout is passed on to the model. While the stream runs, each multi face frame is passed to the
 * model, and the model's result goes to OnData. Ending the stream detaches the handler and resets
 * the model. LatestData is null until the base class sets it.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;
using Tobii.Tech.NETCommon.TrackingDevice.Peeker;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.StreamSettings;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class PeekerSingletonSubscription : SingletonStreamSubscriptionBase<PeekerData>
    {
        private readonly PeekerModel _peekerModel;
        private readonly IMultiFaceSubscription _multiFaceSubscription;

        public PeekerSingletonSubscription(IDeviceStreams deviceStreams, IStreamSettings streamSettings,
            IStreamManager streamManager, ITimerFactory timerFactory)
            : base(deviceStreams, new BlockingQueueDataHandler<PeekerData>(int.MaxValue))
        {
            // The model is created once per subscription object. Its state is cleared by Reset in
            // EndSubscription, not by creating a new model.
            _peekerModel = new PeekerModel(timerFactory, new FacesJumpedHelper());

            (streamSettings as PeekerStreamSettings).ExitCollaborationStateTimeout = ExitCollaborationStateTimeout;

            // Only this reference is taken here. Frames reach OnMultiFaceData only after
            // StartSubscription adds the handler.
            _multiFaceSubscription = streamManager.Subscribe(StreamType.MultiFace) as IMultiFaceSubscription;

            ClearLatestData();
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start peeker stream");

            _multiFaceSubscription.Data += OnMultiFaceData;

            return ResultCode.Success;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End peeker stream");
            _multiFaceSubscription.Data -= OnMultiFaceData;

            // The handler is removed before Reset, so no frame is processed while the model is
            // being reset. The next start then begins from a fresh model state.
            _peekerModel.Reset();

            return ResultCode.Success;
        }

        private void OnMultiFaceData(object sender, MultiFaceData multiFaceData)
        {
            // The model receives every frame and decides the peeker output. This method publishes
            // whatever Process returns without checking it.
            var peekerData = _peekerModel.Process(multiFaceData);
            OnData(peekerData);
        }

        protected override void ClearLatestData()
        {
            LatestData = null;
        }

        /// <summary>
        /// Called through the settings hook set in the constructor. The setting is written straight
        /// onto the model, so it takes effect on the next frames it processes.
        /// </summary>
        private void ExitCollaborationStateTimeout(System.TimeSpan timeout)
        {
            _peekerModel.ExitCollaborationStateTimeout = timeout;
        }
    }
}
