namespace ZalreRia.EyeAssist.Client.Applet
{
    using Server;
    using Settings;

    /// <summary>
    /// The EyeAssist program that shows the suite's notifications to the user.
    /// </summary>
    public class SmorgasbordApplication : ApplicationLauncher
    {
        public SmorgasbordApplication()
            : base(ExecutableApplication.SmorgasbordApplication, null)
        {
        }

        public void ShowCouldNotConnectToEngineNotification()
        {
            ShowNotification(NotificationType.CouldNotConnectToEngine);
        }

        public void ShowCoreEyeTrackingUnavailableNotification()
        {
            ShowNotification(NotificationType.CoreEyeTrackingUnavailable);
        }

        private void ShowNotification(NotificationType notificationType)
        {
            Start("--notification " + notificationType);
        }
    }
}
