/*
 * Feeds face-id state changes from the device's FaceIdContext event into the singleton stream base
 * and keeps the last state in LatestData. Start attaches the handler and then starts the context
 * stream. End detaches it and stops the stream. Device disposal detaches it only while subscribed.
 */
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    /// <summary>
    /// Represents face id singleton subscription.
    /// </summary>
    internal sealed class FaceIdStateSingletonSubscription : SingletonStreamSubscriptionBase<FaceIdStateData>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="FaceIdStateSingletonSubscription"/>.
        /// </summary>
        /// <param name="deviceHandler">the device handler instance</param>
        public FaceIdStateSingletonSubscription(IDeviceHandler deviceHandler)
            : base(deviceHandler, new BlockingQueueDataHandler<FaceIdStateData>(int.MaxValue))
        {
            // Seeds LatestData with an Unknown status, so a read before the first event sees
            // Unknown.
            ClearLatestData();
        }

        protected override void OnDeviceDisposing()
        {
            if (IsSubscribed)
            {
                // The device must implement IInternalDevice; otherwise the cast yields null and
                // the next line throws NullReferenceException.
                var iInternalDevice = DeviceHandler.Device as IInternalDevice;
                iInternalDevice.FaceIdContext.FaceIdStateChanged -= OnFaceIdState;
            }
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start face id stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            // The handler is attached before StartStream, so a state change raised as soon as the
            // stream starts still reaches OnFaceIdState.
            iInternalDevice.FaceIdContext.FaceIdStateChanged += OnFaceIdState;
            return iInternalDevice.FaceIdContext.StartStream();
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End face id stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;
            iInternalDevice.FaceIdContext.FaceIdStateChanged -= OnFaceIdState;

            return iInternalDevice.FaceIdContext.StopStream();
        }

        private void OnFaceIdState(object sender, FaceIdStateData faceIdStateData)
        {
            this.LogDebug($"{nameof(FaceIdStateSingletonSubscription)} - face id state changes to {faceIdStateData.Status}");

            // Set before OnData runs, so LatestData already holds this state while OnData handles
            // it.
            LatestData = faceIdStateData;
            OnData(faceIdStateData);
        }

        protected override void ClearLatestData()
        {
            LatestData = new FaceIdStateData()
            {
                Status = FaceIdStatus.Unknown
            };
        }
    }
}
