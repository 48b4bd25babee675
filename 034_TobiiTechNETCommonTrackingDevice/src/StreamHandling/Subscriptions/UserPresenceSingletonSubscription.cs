/*
 * Subscribes to the user-presence stream through Interop and converts each status callback into a
 * UserPresenceData. Each result is cached in LatestData and then passed to OnData. The native
 * callback delivers status and timestamp as separate arguments rather than as a struct.
 * ClearLatestData, run by the constructor, keeps the cached status at Unknown until the first
 * callback arrives.
 */
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    /// <summary>
    /// Represents user presence singleton subscription.
    /// </summary>
    internal sealed class UserPresenceSingletonSubscription : SingletonStreamSubscriptionBase<UserPresenceData>
    {
        /// <summary>
        /// Kept in a field so the delegate passed to native code remains reachable while this
        /// object lives.
        /// </summary>
        private readonly tobii_user_presence_callback_t _userPresenceCallback;

        /// <summary>
        /// Initializes a new instance of <see cref="UserPresenceSingletonSubscription"/>.
        /// </summary>
        /// <param name="deviceHandler">the device handler instance</param>
        public UserPresenceSingletonSubscription(IDeviceHandler deviceHandler)
            : base(deviceHandler, new BlockingQueueDataHandler<UserPresenceData>(int.MaxValue))
        {
            _userPresenceCallback = OnUserPresence;

            ClearLatestData();
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start user presence stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return Interop.tobii_user_presence_subscribe(iInternalDevice.Context, _userPresenceCallback, default(nint)).ToResultCode();
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End user presence stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return Interop.tobii_user_presence_unsubscribe(iInternalDevice.Context).ToResultCode();
        }

        /// <summary>
        /// The timestamp is copied unchanged, and userData is ignored, matching the zero passed at
        /// subscribe.
        /// </summary>
        private void OnUserPresence(tobii_user_presence_status_t status, long timestampUs, nint userData)
        {
            var data = new UserPresenceData()
            {
                Timestamp = new Timestamp() { Value = timestampUs }
            };

            // Native AWAY maps to LookingAway and PRESENT to LookingAtScreen. Any value outside
            // the three cases leaves Status at its default, which need not be Unknown.
            switch (status)
            {
                case tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_UNKNOWN:
                    data.Status = UserPresenceStatus.Unknown;
                    break;

                case tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY:
                    data.Status = UserPresenceStatus.LookingAway;
                    break;

                case tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT:
                    data.Status = UserPresenceStatus.LookingAtScreen;
                    break;
            }

            // Updated before OnData runs, so LatestData already reflects this sample while OnData
            // handles it. It holds this value until the next callback or a call to
            // ClearLatestData.
            LatestData = data;
            OnData(data);
        }

        protected override void ClearLatestData()
        {
            LatestData = new UserPresenceData() { Status = UserPresenceStatus.Unknown };
        }
    }
}
