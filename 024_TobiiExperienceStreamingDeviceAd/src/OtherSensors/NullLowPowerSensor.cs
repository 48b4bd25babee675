using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors
{
    /// <summary>
    /// Provides Null Streams
    /// </summary>
    public class NullLowPowerSensor : ILowPowerSensorStreams
    {
        /// <summary>
        /// Ambient light level data for low power sensor.
        /// </summary>
        public IAvailabilityStream<AmbientLightLevelData> LowPowerAmbientLightLevel => new NullStream<AmbientLightLevelData>();
        /// <summary>
        /// Presence data containing information about whether a user is present for low power sensor.
        /// </summary>
        public IAvailabilityStream<LowPowerPresenceData> LowPowerPresence { get; } = new NullStream<LowPowerPresenceData>();
        /// <summary>
        /// User presence data for low power sensor
        /// </summary>
        public IAvailabilityStream<UserPresenceData> LowPowerUserPresence { get; } = new NullStream<UserPresenceData>();

        /// <summary>
        /// Low power multi face data
        /// </summary>
        public IAvailabilityStream<MultiFaceData> LowPowerMultiFace { get; } = new NullStream<MultiFaceData>();

        /// <summary>
        /// Low power head pose data
        /// </summary>
        public IAvailabilityStream<HeadPoseData> LowPowerHeadPose { get; } = new NullStream<HeadPoseData>();
    }
}
