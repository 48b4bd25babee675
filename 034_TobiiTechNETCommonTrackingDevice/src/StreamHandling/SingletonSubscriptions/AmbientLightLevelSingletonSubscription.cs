/*
 * Forwards ambient light level readings to subscribers. It prefers the low-power sensor stream
 * when that stream reports itself available at start and falls back to the device stream
 * otherwise. Incoming messages reach Send, which stores each one as LatestData and passes it to
 * OnData, with a BlockingQueueDataHandler given to the base.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class AmbientLightLevelSingletonSubscription : SingletonStreamSubscriptionBase<AmbientLightLevelData>, IReceiver<AmbientLightLevelData>
    {
        #region Variables

        private readonly ILowPowerSensorStreams _lowPowerSensorStreams;
        /// <summary>
        /// Records which publisher StartSubscription attached to, so EndSubscription detaches the
        /// same one even if availability changes in between.
        /// </summary>
        private bool _lowPowerAttached;

        #endregion

        #region Constructor / Destructor

        public AmbientLightLevelSingletonSubscription(IDeviceStreams deviceStreams, ILowPowerSensorStreams lowPowerSensorStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<AmbientLightLevelData>())
        {
            _lowPowerSensorStreams = lowPowerSensorStreams;
        }

        #endregion

        #region Public Methods

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start ambient light level stream");

            // Availability is read once per start; a later change does not switch streams while
            // subscribed.
            _lowPowerAttached = _lowPowerSensorStreams.LowPowerAmbientLightLevel.Availability.Available;
            if (_lowPowerAttached)
            {
                _lowPowerSensorStreams.LowPowerAmbientLightLevel.Publisher.Attach(this).GetAwaiter().GetResult();
            }
            else
            {
                DeviceStreams.AmbientLightLevel.Publisher.Attach(this).GetAwaiter().GetResult();
            }

            return ResultCode.Success;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End ambient light level stream");
            // The stream that was attached at start is the one detached.
            if (_lowPowerAttached)
            {
                _lowPowerSensorStreams.LowPowerAmbientLightLevel.Publisher.Detach(this);
            }
            else
            {
                DeviceStreams.AmbientLightLevel.Publisher.Detach(this);
            }
            return ResultCode.Success;
        }

        private void OnAmbientLightLevel(AmbientLightLevelData ambientLightLevelData)
        {
            // LatestData is set before OnData, so it already holds this reading when the reading
            // is published.
            LatestData = ambientLightLevelData;
            OnData(ambientLightLevelData);
        }

        protected override void ClearLatestData()
        {
            // After clearing, LatestData is a reading marked Invalid rather than null.
            LatestData = new AmbientLightLevelData { Status = AmbientLightLevelStatus.Invalid };
        }

        /// <summary>
        /// Async without await, so the reading is stored and published synchronously before the
        /// returned task completes.
        /// </summary>
        public async Task Send(AmbientLightLevelData message)
        {
            OnAmbientLightLevel(message);
        }

        #endregion
    }
}
