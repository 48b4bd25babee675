namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications
{
    public interface INotificationLauncher
    {
        bool ShowNotification(NotificationType notificationType);
    }

    /// <summary>
    /// Kinds of notification the launcher can show.
    /// </summary>
    public enum NotificationType
    {
        UnDimScreen, // Notify user that the privacy dimming has been paused
        TurnOnScreen,
        UnBlurScreen,
        PrivacyScreenSnoozed,
        FaceIDEnrollmentNeeded,
        BatterySave,
        BatterySaverActive
    }
}
