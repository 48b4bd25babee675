namespace Briteza.Phoenix.Updater.Models.Workers
{
    /// <summary>
    /// Defines update abilities for updater worker classes.
    /// </summary>
    internal interface IUpdateWorker
    {
        /// <summary>
        /// Checks if update is downloaded and pending.
        /// </summary>
        /// <returns>True, if update is downloaded and pending, otherwise false.</returns>
        bool CheckIfUpdateIsDownloadedAndPending();

        /// <summary>
        /// Initiates update of downloaded files.
        /// </summary>
        /// <returns>True, if update process initialization was successful, otherwise false.</returns>
        bool Update();

        /// <summary>
        /// Cleanups all updater environment dirs.
        /// </summary>
        /// <returns>True, cleanup was successful, otherwise false.</returns>
        bool Cleanup();
    }
}
