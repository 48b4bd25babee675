namespace Tobii.Service.NotificationStarter
{
    /// <summary>
    /// Abstract interface for app process launching
    /// </summary>
    public interface ILauncher
    {
        /// <summary>
        /// Lanunch app in background. App is responsible for GetStarted notification
        /// </summary>
        /// <returns>success</returns>
        bool StartExperienceAppSilentBackgroundProcessing();

        /// <summary>
        /// Check installation status for xpy
        /// </summary>
        /// <returns>success</returns>
        bool LauchAppIfInstalled();
    }
}
