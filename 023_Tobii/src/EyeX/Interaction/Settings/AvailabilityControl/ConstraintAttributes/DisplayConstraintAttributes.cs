using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    public sealed class DisplayStatusConstraintAttribute : ConstraintAttribute
    {
        public DisplayStatus DisplayStatus { get; set; }
    }

    public enum DisplayStatus
    {
        DisplayOn = 1,
        DisplayOff = 2,
        On = DisplayOn
    }

    /// <summary>
    /// Holds while the tracked display is not rotated.
    /// </summary>
    public sealed class DisplayRotationConstraintAttribute : ConstraintAttribute
    {
    }

    /// <summary>
    /// Holds while the displays have all the DisplayConfig flags.
    /// </summary>
    public sealed class DisplayConfigConstraintAttribute : ConstraintAttribute
    {
        public DisplayConfig DisplayConfig { get; set; }
    }

    [Flags]
    public enum DisplayConfig
    {
        SingleMonitor = 1,
        MultipleMonitors = 1 << 1,
        NoDisplayDuplication = 1 << 2,
        SingleMonitorSpotlights = 1 << 3,
        NoDisplayDuplicationSpotlights = 1 << 4,
        AnyMonitorSupportsWmiBrightness = 1 << 5,
        MoreThanOneDisplay = MultipleMonitors,
        MultipleMonitorsPresent = MultipleMonitors,
        OneDisplayOrOneGroup = SingleMonitorSpotlights,
        NoScreenDuplicating = NoDisplayDuplication,
        NoScreenDuplicatingOrOnlyGroupScreenDuplicating = NoDisplayDuplicationSpotlights,
        OneDisplay = SingleMonitor,
        BrightnessChangeSupported = AnyMonitorSupportsWmiBrightness
    }

    /// <summary>
    /// Holds while the eye tracker is paired with a screen.
    /// </summary>
    public sealed class TrackedMonitorConstraintAttribute : ConstraintAttribute
    {
        public TrackedMonitorStatus TrackedMonitorStatus { get; set; }
    }

    public enum TrackedMonitorStatus
    {
        Tracked,
        NotTracked,
        TrackedMonitorAvailable = Tracked,
        TrackedMonitorUnavailable = NotTracked
    }
}
