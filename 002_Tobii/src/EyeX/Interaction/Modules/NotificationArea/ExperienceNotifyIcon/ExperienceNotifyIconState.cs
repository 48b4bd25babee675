/*
 * Enumerates the states the notification-area icon can display, including tracking, paused, error
 * and disconnected.
 */
namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon
{
    public enum ExperienceNotifyIconState
    {
        GetStarted,
        Tracking,
        Error,
        TrackingPaused,
        InvalidConfiguration,
        Initializing,
        Disconnected,
        Configuring,
        FeaturePaused,
    }
}
