namespace Briteza.Phoenix.Updater.Engine
{
    /// <summary>
    /// Defines update abilities for applications and their backend.
    /// </summary>
    internal interface IUpdater
    {
        /// <summary>
        /// Determines if an update operation is currently running.
        /// </summary>
        bool IsUpdating { get; }

        /// <summary>
        /// Checks for available updates, downloads them and starts the update if one is available.
        /// </summary>
        void CheckForUpdate();

        /// <summary>
        /// Updates the main application with previously downloaded files.
        /// </summary>
        /// <param name="isLauncherCall">True, if call was initiated by the launcher.</param>
        void UpdateApplication(bool isLauncherCall = false);

        /// <summary>
        /// Updates the launcher application with previously downloaded files.
        /// </summary>
        /// <param name="isLauncherCall">True, if call was initiated by the launcher.</param>
        void UpdateLauncher(bool isLauncherCall = false);
    }
}
