/*
 * Builds the low power sensor streams on the Windows human presence sensor when one is found.
 * Presence and ambient light level both come from a single HumanPresenceSensorReading source,
 * while user presence, multi-face and head pose are always null streams. The sensor check runs
 * once, in the constructor, so this instance keeps whichever source it picked for its whole life.
 */
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Windows.Devices.Sensors;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.WinPresenceSensor
{
    internal class PresenceSensor : ILowPowerSensorStreams
    {
        public IAvailabilityStream<LowPowerPresenceData> LowPowerPresence { get; }
        public IAvailabilityStream<AmbientLightLevelData> LowPowerAmbientLightLevel { get; }
        public IAvailabilityStream<UserPresenceData> LowPowerUserPresence { get; } = new NullStream<UserPresenceData>();
        public IAvailabilityStream<MultiFaceData> LowPowerMultiFace { get; } = new NullStream<MultiFaceData>();
        public IAvailabilityStream<HeadPoseData> LowPowerHeadPose { get; } = new NullStream<HeadPoseData>();
        public PresenceSensor()
        {
            IAvailabilityStream<HumanPresenceSensorReading> lowPowerPresence;
            if (WinPresenceSubscriber.IsSensorPresent())
            {
                // This one source instance feeds both derived streams below, so both read from the
                // same WinPresenceSubscriber.
                lowPowerPresence = new WinPresenceSubscriberStream(new WinPresenceSubscriber(), true);
            }
            else
            {
                // Without a sensor, the derived streams still exist and wrap a null source, so
                // callers can use both properties either way.
                lowPowerPresence = new NullStream<HumanPresenceSensorReading>();
            }
            LowPowerPresence = new PresenceSensorStream(lowPowerPresence);
            LowPowerAmbientLightLevel = new PresenceSensorAmbientLightLevelStream(lowPowerPresence);
        }
    }
}
