/*
 * Supplies presence status from one of two publishers, chosen when the stream starts. If the low
 * power sensor's presence stream is available, this object registers there. Otherwise it registers
 * on the regular device presence stream. Regular presence messages are forwarded as they arrive.
 * Low power messages are converted to PresenceData, keeping the timestamp and mapping
 * GenericStatus through ToPresenceStatus. Both kinds pass through OnPresence, which records
 * LatestData before calling OnData. LatestData starts as NotDetected, and ClearLatestData resets
 * it to NotDetected.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.Extensions;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class PresenceSingletonSubscription : SingletonStreamSubscriptionBase<PresenceData>,
        IReceiver<PresenceData>, IReceiver<LowPowerPresenceData>
    {
        private readonly ILowPowerSensorStreams _lowPowerSensorStreams;
        public PresenceSingletonSubscription(IDeviceStreams deviceStreams, ILowPowerSensorStreams lowPowerSensorStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<PresenceData>(int.MaxValue))
        {
            _lowPowerSensorStreams = lowPowerSensorStreams;
            // Sets a NotDetected status before any message, so readers have a value from
            // construction onward.
            ClearLatestData();
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode StartSubscription()
        {
            this.LogInfo("Start presence stream");

            // Availability is read only here. A change while the stream runs does not switch
            // sources until the stream is ended and started again.
            if (_lowPowerSensorStreams.LowPowerPresence.Availability.Available)
            {
                _lowPowerSensorStreams.LowPowerPresence.Publisher.Attach(this).GetAwaiter().GetResult();
            }
            else
            {
                DeviceStreams.Presence.Publisher.Attach(this).GetAwaiter().GetResult();
            }
            
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode EndSubscription()
        {
            this.LogInfo("End presence stream");
            // Both publishers are detached because no field records which one was attached in
            // StartSubscription.
            _lowPowerSensorStreams.LowPowerPresence.Publisher.Detach(this);
            DeviceStreams.Presence.Publisher.Detach(this);
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        private void OnPresence(PresenceData data)
        {
            // LatestData is set before OnData, so anything reached from OnData sees this message
            // as the current presence.
            LatestData = data;
            OnData(data);
        }

        protected override void ClearLatestData() =>
            LatestData = new PresenceData
            {
                Status = PresenceStatus.NotDetected
            };

        public async Task Send(PresenceData message)
        {
            OnPresence(message);
        }

        public Task Send(LowPowerPresenceData message)
        {
            // Only Status and Timestamp are set on the converted message. Every other PresenceData
            // member keeps its default value.
            OnPresence(new PresenceData()
            {
                Status = message.GenericStatus.ToPresenceStatus(),
                Timestamp = message.Timestamp
            });

            return Task.CompletedTask;
        }
    }
}
