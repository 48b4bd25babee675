/*
 * Delivers user presence updates from the low-power sensor stream when that stream reports itself
 * available, and from the device stream otherwise. The latest status is stored and replayed to
 * each newly added Data handler. The stored status resets to Unknown rather than null, so a new
 * handler gets a status at once.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class UserPresenceSingletonSubscription : SingletonStreamSubscriptionBase<UserPresenceData>, IReceiver<UserPresenceData>
    {
        private readonly ILowPowerSensorStreams _lowPowerSensorStreams;
        /// <summary>
        /// Records which source StartSubscription attached to, so EndSubscription detaches that
        /// same one even if availability has changed since.
        /// </summary>
        private bool _attachedToLowPower;

        public UserPresenceSingletonSubscription(IDeviceStreams deviceStreams, ILowPowerSensorStreams lowPowerSensorStreams)
                                                : base(deviceStreams, new BlockingQueueDataHandler<UserPresenceData>(int.MaxValue))
        {
            _lowPowerSensorStreams = lowPowerSensorStreams;
            // Seeds LatestData with Unknown before any handler registers.
            ClearLatestData();
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start user presence stream");
            // Availability is sampled only at start. A source that becomes available later is
            // picked up only after a full unsubscribe and resubscribe.
            _attachedToLowPower = _lowPowerSensorStreams.LowPowerUserPresence.Availability.Available;
            if (_attachedToLowPower)
                _lowPowerSensorStreams.LowPowerUserPresence.Publisher.Attach(this).GetAwaiter().GetResult();
            else
                DeviceStreams.UserPresence.Publisher.Attach(this).GetAwaiter().GetResult();
            return ResultCode.ESupportedStreams_Ok;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End user presence stream");
            // Detaches from whichever source was attached at start.
            if (_attachedToLowPower)
                _lowPowerSensorStreams.LowPowerUserPresence.Publisher.Detach(this);
            else
                DeviceStreams.UserPresence.Publisher.Detach(this);
            return ResultCode.ESupportedStreams_Ok;
        }

        private void OnUserPresence(UserPresenceData data)
        {
            // Stored before queueing, so a handler added while this item waits in the queue is
            // replayed this status.
            LatestData = data;
            OnData(data);
        }

        protected override void ClearLatestData()
        {
            LatestData = new UserPresenceData {Status = UserPresenceStatus.Unknown};
        }

        public async Task Send(UserPresenceData message)
        {
            OnUserPresence(message);
        }
    }
}
