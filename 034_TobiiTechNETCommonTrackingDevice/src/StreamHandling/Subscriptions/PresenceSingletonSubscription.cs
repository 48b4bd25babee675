/*
 * Subscribes to the partner presence stream and turns each native report into a PresenceData. The
 * data is stored as LatestData and then passed to OnData. If a report's status is not a defined
 * enum value, the callback reads the status and timestamp fields the other way round before
 * mapping the status onto PresenceStatus. ClearLatestData, called from the constructor, resets the
 * cached value to Unknown.
 */
using System;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    /// <summary>
    /// Represents presence singleton subscription.
    /// </summary>
    internal sealed class PresenceSingletonSubscription : SingletonStreamSubscriptionBase<PresenceData>
    {
        /// <summary>
        /// Stored in a field so the delegate given to native code stays reachable for this object's
        /// lifetime.
        /// </summary>
        private readonly tobii_presence_callback_t _presenceCallback;

        /// <summary>
        /// Initializes a new instance of <see cref="PresenceSingletonSubscription"/>.
        /// </summary>
        /// <param name="deviceHandler">the device handler instance</param>
        public PresenceSingletonSubscription(IDeviceHandler deviceHandler)
            : base(deviceHandler, new BlockingQueueDataHandler<PresenceData>(int.MaxValue))
        {
            _presenceCallback = OnPresence;

            ClearLatestData();
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start presence stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return PartnerInterop.tobii_presence_subscribe(iInternalDevice.Context, _presenceCallback, default(nint))
                .ToResultCode();
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End presence stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return PartnerInterop.tobii_presence_unsubscribe(iInternalDevice.Context).ToResultCode();
        }

        private void OnPresence(ref tobii_presence_t presence, nint userData)
        {
            // In case SE start reporting invalid status or timestamp, try to convert it.
            var defined = Enum.IsDefined(typeof(tobii_presence_status_t), presence.status);
            var presenceStatus = presence.status;
            var timestamp = presence.timestamp_us;

            // When the status is undefined, the timestamp's decimal text is parsed as the status,
            // and the status's numeric text is parsed as the timestamp. For example, a status
            // holding 123456789 and a timestamp_us holding 2 give timestamp 123456789 and status
            // value 2. Int64.TryParse succeeds here because an undefined enum value prints as its
            // number.
            if (!defined)
            {
                Enum.TryParse(presence.timestamp_us.ToString(), out presenceStatus);
                Int64.TryParse(presence.status.ToString(), out timestamp);
            }

            var data = new PresenceData()
            {
                Timestamp = new Timestamp() { Value = timestamp }
            };

            // A status matching none of the three cases leaves data.Status at its default value.
            switch (presenceStatus)
            {
                case tobii_presence_status_t.TOBII_PRESENCE_STATUS_UNKNOWN:
                    data.Status = PresenceStatus.Unknown;
                    break;

                case tobii_presence_status_t.TOBII_PRESENCE_STATUS_AWAY:
                    data.Status = PresenceStatus.Away;
                    break;

                case tobii_presence_status_t.TOBII_PRESENCE_STATUS_PRESENT:
                    data.Status = PresenceStatus.Present;
                    break;
            }

            // Set before OnData runs, so LatestData already holds this report while OnData handles
            // it.
            LatestData = data;
            OnData(data);
        }

        protected override void ClearLatestData()
        {
            LatestData = new PresenceData() { Status = PresenceStatus.Unknown };
        }
    }
}
