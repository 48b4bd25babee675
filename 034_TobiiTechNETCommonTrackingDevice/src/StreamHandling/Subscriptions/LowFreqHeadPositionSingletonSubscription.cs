/*
 * Subscribes to the partner low-frequency head-position stream. Each sample's position is smoothed
 * by a OneEuroFilter3d before the sample is passed to OnData. StartSubscription registers
 * _headPositionCallback on the device context, and EndSubscription unregisters it. Both return the
 * converted native result.
 */
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    /// <summary>
    /// Represents low frequency head position stream singleton subscription.
    /// </summary>
    internal sealed class LowFreqHeadPositionSingletonSubscription : SingletonStreamSubscriptionBase<LowFreqHeadPositionData>
    {
        #region Fields

        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable for the life of
        /// this object.
        /// </summary>
        private readonly tobii_head_position_callback_t _headPositionCallback;
        /// <summary>
        /// There is one filter per subscription instance. Its smoothing state carries across every
        /// callback, and nothing in this class resets it, including on unsubscribe.
        /// </summary>
        private readonly OneEuroFilter3d _filter;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of <see cref="LowFreqHeadPositionSingletonSubscription"/>.
        /// </summary>
        public LowFreqHeadPositionSingletonSubscription(IDeviceHandler deviceHandler)
            : base(deviceHandler, new BlockingQueueDataHandler<LowFreqHeadPositionData>(int.MaxValue))
        {
            _headPositionCallback = OnHeadPosition;

            _filter = new OneEuroFilter3d();
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start low freq head position stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return PartnerInterop.tobii_low_frequency_head_position_subscribe(iInternalDevice.Context, _headPositionCallback, default(nint))
                .ToResultCode();
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End low freq head position stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return PartnerInterop.tobii_low_frequency_head_position_unsubscribe(iInternalDevice.Context).ToResultCode();
        }

        private void OnHeadPosition(ref tobii_low_frequency_head_position_t headPosition, nint userData)
        {
            // Filter receives the sample's timestamp along with x, y and z. Every sample is
            // filtered whatever its validity, so an invalid position also enters the filter state.
            var data = new LowFreqHeadPositionData()
            {
                Timestamp = new Timestamp() { Value = headPosition.timestamp_us },
                Validity = (Validity)(headPosition.validity == tobii_validity_t.TOBII_VALIDITY_VALID ? 1 : 0),
                Position = _filter.Filter(headPosition.position_xyz.x, headPosition.position_xyz.y, headPosition.position_xyz.z, headPosition.timestamp_us)
            };

            OnData(data);
        }
    }
}
