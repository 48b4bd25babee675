/*
 * Supplies multi face data from one of two publishers, chosen when the stream starts. If the low
 * power sensor's multi face stream reports itself available, this object registers there.
 * Otherwise it registers on the regular device multi face stream. Either publisher calls Send,
 * which reaches OnData through OnMultiFace unchanged. Output is buffered by a queue handler
 * constructed with int.MaxValue.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class MultiFaceSingletonSubscription : SingletonStreamSubscriptionBase<MultiFaceData>, IReceiver<MultiFaceData>
    {
        private readonly ILowPowerSensorStreams _lowPowerSensorStreams;
        public MultiFaceSingletonSubscription(IDeviceStreams deviceStreams, ILowPowerSensorStreams lowPowerSensorStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<MultiFaceData>(int.MaxValue))
        {
            _lowPowerSensorStreams = lowPowerSensorStreams;
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode StartSubscription()
        {
            this.LogInfo("Start multi face stream");

            // Availability is checked only at start. If it changes while the stream is running,
            // the source stays as chosen until the stream is ended and started again.
            if (_lowPowerSensorStreams.LowPowerMultiFace.Availability.Available)
            {
                _lowPowerSensorStreams.LowPowerMultiFace.Publisher.Attach(this).GetAwaiter().GetResult();
            }
            else
            {
                DeviceStreams.MultiFace.Publisher.Attach(this).GetAwaiter().GetResult();
            }
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode EndSubscription()
        {
            this.LogInfo("End multi face stream");
            // Both publishers are detached because no field records which one StartSubscription
            // picked. Detaching from both covers either branch.
            _lowPowerSensorStreams.LowPowerMultiFace.Publisher.Detach(this);
            DeviceStreams.MultiFace.Publisher.Detach(this);
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        private void OnMultiFace(MultiFaceData multiFaceData)
        {
            OnData(multiFaceData);
        }

        /// <summary>
        /// This method has no await, so it runs synchronously on the publisher's call. Exceptions
        /// end up in the returned task instead of being thrown.
        /// </summary>
        public async Task Send(MultiFaceData message)
        {
            OnMultiFace(message);
        }
    }
}
