using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    /// <summary>
    /// Holds while the tracking device is in the required state (DontCare: always).
    /// </summary>
    public sealed class TrackingDeviceStatusConstraintAttribute : ConstraintAttribute
    {
        public DeviceStatus RequiredDeviceStatus { get; set; }
    }

    public enum DeviceStatus
    {
        DontCare,
        Available,
        Unavailable,

        /// <summary>
        /// The device is tracking: the state the constraint reports as Available.
        /// </summary>
        Tracking = Available
    }

    /// <summary>
    /// Holds while the device has the capabilities enabled (MatchContains: all of these).
    /// </summary>
    public sealed class TrackingDeviceCapabilityEnablabilityConstraintAttribute : ConstraintAttribute
    {
        public DeviceCapability DeviceCapability { get; set; }

        public bool MatchContains { get; set; }
    }

    /// <summary>
    /// Holds while the device offers the capabilities (ExactMatch: exactly these).
    /// </summary>
    public sealed class TrackingDeviceCapabilityAvailabilityConstraintAttribute : ConstraintAttribute
    {
        public DeviceCapability DeviceCapability { get; set; }

        public bool ExactMatch { get; set; }
    }

    /// <summary>
    /// Holds when a device with the capabilities has ever been connected.
    /// </summary>
    public sealed class HighestEverConnectedTrackingDeviceCapabilityConstraintAttribute : ConstraintAttribute
    {
        public DeviceCapability DeviceCapability { get; set; }

        public bool ExactMatch { get; set; }
    }

    public sealed class MultiMonitorPresenceOrSingleMonitorUserPresenceConstraintAttribute : ConstraintAttribute
    {
    }

    [Flags]
    public enum DeviceCapability
    {
        None = 0,
        Presence = 1,
        Gaze = 1 << 1,
        UserPresence = 1 << 2,
        HeadPosition = 1 << 3,
        LowFrequencyHeadPosition = 1 << 4,
        LowFrequencyHeadRotation = 1 << 5,
        FaceId = 1 << 6,
        MultipleFaces = 1 << 7,
        AmbientLightLevel = 1 << 8,
        SecondaryCameraImage = 1 << 9,
        FacialLandmarks = 1 << 10,
        GazeTracking = Gaze,
        HeadPose = HeadPosition
    }
}
