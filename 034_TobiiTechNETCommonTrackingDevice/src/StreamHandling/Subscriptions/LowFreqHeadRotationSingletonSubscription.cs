/*
 * Subscribes to the experimental low-frequency head-rotation stream through
 * InternalExperimentalInterop. Each sample's rotation is run through a OneEuroFilter3d and the
 * result is passed to OnData. Start and end register and unregister _headRotationCallback on the
 * device context and return the converted native result.
 */
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    /// <summary>
    /// Represents low frequency head rotation stream singleton subscription.
    /// </summary>
    internal sealed class LowFreqHeadRotationSingletonSubscription : SingletonStreamSubscriptionBase<LowFreqHeadRotationData>
    {
        #region Fields

        /// <summary>
        /// Kept in a field so the delegate passed to native code is not collected while this object
        /// lives.
        /// </summary>
        private readonly tobii_head_rotation_callback_t _headRotationCallback;
        /// <summary>
        /// This filter is separate from the head-position one and keeps its state across every
        /// rotation callback. Nothing in this class resets it.
        /// </summary>
        private readonly OneEuroFilter3d _filter;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of <see cref="LowFreqHeadRotationSingletonSubscription"/>.
        /// </summary>
        public LowFreqHeadRotationSingletonSubscription(IDeviceHandler deviceHandler)
            : base(deviceHandler, new BlockingQueueDataHandler<LowFreqHeadRotationData>(int.MaxValue))
        {
            _headRotationCallback = OnHeadRotation;

            _filter = new OneEuroFilter3d();
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start low freq head rotation stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return InternalExperimentalInterop.tobii_low_frequency_head_rotation_subscribe(iInternalDevice.Context, _headRotationCallback, default(nint))
                .ToResultCode();
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End low freq head rotation stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return InternalExperimentalInterop.tobii_low_frequency_head_rotation_unsubscribe(iInternalDevice.Context).ToResultCode();
        }

        private void OnHeadRotation(ref tobii_low_frequency_head_rotation_t headRotation, nint userData)
        {
            // The three rotation components and the timestamp go through Filter together. Samples
            // flagged invalid are filtered too, so they still change the filter state seen by
            // later samples.
            var data = new LowFreqHeadRotationData()
            {
                Timestamp = new Timestamp() { Value = headRotation.timestamp_us},
                Validity = (Validity)(headRotation.validity == tobii_validity_t.TOBII_VALIDITY_VALID ? 1 : 0),
                Rotation = _filter.Filter(headRotation.rotation_xyz.x, headRotation.rotation_xyz.y, headRotation.rotation_xyz.z, headRotation.timestamp_us)
            };

            OnData(data);
        }
    }
}
