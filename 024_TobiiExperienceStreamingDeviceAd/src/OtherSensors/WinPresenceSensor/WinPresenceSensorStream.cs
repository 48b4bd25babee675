/*
 * Connects the Windows human presence sensor to the streaming framework. WinPresenceSubscriber
 * fetches the default sensor once, when it is constructed, and forwards each ReadingChanged
 * reading to one stored callback. WinPresenceSubscriberStream wraps that subscriber as a raw
 * device stream, and PresenceSensorStream maps each reading to LowPowerPresenceData.
 * PresenceSensorAmbientLightLevelStream shares the raw stream's availability and answers every
 * receiver with NotSupported, carrying no light data.
 */
using System;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using DAmbientLightLevelStatus = Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel.AmbientLightLevelStatus;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.WinPresenceSensor
{
    /// <summary>
    /// A stream of ambientLightLevel data
    /// </summary>
    internal class PresenceSensorAmbientLightLevelStream : IAvailabilityStream<AmbientLightLevelData>
    {
        private readonly IOutboundEndpoint<AmbientLightLevelData> _outbound;
        private readonly IAvailabilityStream<Windows.Devices.Sensors.HumanPresenceSensorReading> _presenceSubscriberStream;

        public IPublisher<AmbientLightLevelData> Publisher => _outbound;

        public IPublisher<Availability> AvailabilityPublisher => _presenceSubscriberStream.AvailabilityPublisher;

        public Availability Availability => _presenceSubscriberStream.Availability;

        public PresenceSensorAmbientLightLevelStream(IAvailabilityStream<Windows.Devices.Sensors.HumanPresenceSensorReading> presenceSubscriberStream)
        {
            _presenceSubscriberStream = presenceSubscriberStream;
            _outbound = new OutboundEndpoint<AmbientLightLevelData>(false);
            // Like the Altek version, each attaching receiver, first or later, gets one
            // NotSupported message, and this class sends nothing else on _outbound.
            _outbound.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(new AmbientLightLevelData
                {
                    Status = DAmbientLightLevelStatus.NotSupported
                });
            };
            _outbound.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(new AmbientLightLevelData
                {
                    Status = DAmbientLightLevelStatus.NotSupported
                });
            };
        }
    }

    /// <summary>
    /// A transform availability stream to convert the windows presence data to generic LPP stream
    /// </summary>
    internal class PresenceSensorStream :
        TransformAvailabilityStream<Windows.Devices.Sensors.HumanPresenceSensorReading, LowPowerPresenceData>
    {
        public PresenceSensorStream(IAvailabilityStream<Windows.Devices.Sensors.HumanPresenceSensorReading> source) :
            base(source, Transform, true)
        {
        }

        private static LowPowerPresenceData Transform(Windows.Devices.Sensors.HumanPresenceSensorReading sensorData)
        {
            // Present maps to Engaged, NotPresent to Away and Unknown to NoPresence. Any other
            // Presence value leaves gp null, so GenericStatus is then null.
            var gp = default(GenericStatus?);
            switch (sensorData.Presence)
            {
                case Windows.Devices.Sensors.HumanPresence.Present:
                    gp = GenericStatus.Engaged;
                    break;
                case Windows.Devices.Sensors.HumanPresence.NotPresent:
                    gp = GenericStatus.Away;
                    break;
                case Windows.Devices.Sensors.HumanPresence.Unknown:
                    gp = GenericStatus.NoPresence;
                    break;
            }

            // Uses the reading's own DateTimeOffset ticks, in 100-nanosecond units. The Altek head
            // pose stream instead stamps its data from a time provider.
            var presence = new Timestamp() { Value = sensorData.Timestamp.Ticks };
            return new LowPowerPresenceData
            {
                GenericStatus = gp,
                Timestamp = presence,
            };
        }
    }

    /// <summary>
    /// A subscriber class for Windows Hello Presence Sensor
    /// </summary>
    internal class WinPresenceSubscriber : Domain.Device.ISubscriber<Windows.Devices.Sensors.HumanPresenceSensorReading>
    {
        private Windows.Devices.Sensors.HumanPresenceSensor _presenceSensor;
        private Action<Windows.Devices.Sensors.HumanPresenceSensorReading> _callback;

        public WinPresenceSubscriber()
        {
            // The constructor blocks until GetDefaultAsync completes. If it throws, the error is
            // logged and _presenceSensor stays null, so Subscribe and Unsubscribe then leave the
            // sensor alone.
            try
            {
                // Get Human Presence Sensor default device
                _presenceSensor = Windows.Devices.Sensors.HumanPresenceSensor.GetDefaultAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                this.LogError("Exception on getting Human Presence Sensor:", ex);
            }
        }

        // determine if any human presence sensor is present
        public static bool IsSensorPresent() =>
            Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(
                Windows.Devices.Sensors.HumanPresenceSensor.GetDeviceSelector()).GetAwaiter().GetResult().Count != 0;

        public void Subscribe(Action<Windows.Devices.Sensors.HumanPresenceSensorReading> callback)
        {
            // The callback is stored even when no sensor was found; only the most recent callback
            // is kept.
            _callback = callback;
            if (_presenceSensor != null)
            {
                _presenceSensor.ReadingChanged += PresenceenceSensor_ReadingChanged;
            }
        }

        public void Unsubscribe()
        {
            if (_presenceSensor != null)
            {
                // Only the event handler is removed; _callback keeps its last value.
                _presenceSensor.ReadingChanged -= PresenceenceSensor_ReadingChanged;
            }
        }

        private void PresenceenceSensor_ReadingChanged(Windows.Devices.Sensors.HumanPresenceSensor sender,
            Windows.Devices.Sensors.HumanPresenceSensorReadingChangedEventArgs args)
        {
            // Events with null args or a null reading are dropped. The callback runs before the
            // debug line is written.
            if (args?.Reading != null)
            {
                _callback.Invoke(args.Reading);

                this.LogDebug(
                    string.Format(
                        "Receive Human presence sensor data: {0}",
                        args.Reading.Presence));
            }
        }
    }

    /// <summary>
    /// Stream to execute on presence sensor
    /// </summary>
    internal class WinPresenceSubscriberStream : DeviceRawStream<Windows.Devices.Sensors.HumanPresenceSensorReading>
    {
        /// <summary>
        /// Like FaceInfoStream, passes false as the second base argument, along with the caller's
        /// availability flag.
        /// </summary>
        public WinPresenceSubscriberStream(Domain.Device.ISubscriber<Windows.Devices.Sensors.HumanPresenceSensorReading> subscriber, bool isAvailable) :

            base(subscriber, false, isAvailable)
        {
        }
    }
}
