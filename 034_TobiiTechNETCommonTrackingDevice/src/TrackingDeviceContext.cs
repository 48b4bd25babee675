using System.Collections.Generic;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    /// <summary>
    /// The stream subscriptions of an application, over the device connection and the low-power
    /// sensor it shares with the rest of the application.
    /// </summary>
    public sealed class TrackingDeviceContext : IStreamManager
    {
        private readonly StreamManager _streamManager;

        public TrackingDeviceContext(IDevicesAndStreams devicesAndStreams, ILowPowerSensorStreams lowPowerSensorStreams, ITimerFactory timerFactory)
        {
            _streamManager = new StreamManager(devicesAndStreams.DeviceStreams, lowPowerSensorStreams, devicesAndStreams.Devices, timerFactory);
        }

        public IStreamSubscription Subscribe(StreamType streamType, IInvoker invoker = null, IStreamSettings streamSettings = null) =>
            _streamManager.Subscribe(streamType, invoker, streamSettings);

        public IStreamCapability GetCapability(StreamType streamType) => _streamManager.GetCapability(streamType);

        public Dictionary<StreamType, int> StreamsSubscribed() => _streamManager.StreamsSubscribed();

        public void Dispose() => _streamManager.Dispose();
    }
}
