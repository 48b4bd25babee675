namespace Briteza.Phoenix.Updater.Models.Workers
{
    /// <summary>
    /// Defines download and unzip abilities for updater worker classes.
    /// </summary>
    internal interface IDownloadWorker
    {
        /// <summary>
        /// Checks if update is available.
        /// </summary>
        /// <returns>True, if update available, otherwise false.</returns>
        bool CheckIfUpdateIsAvailable();

        /// <summary>
        /// Downloads files from server and unzip if necessary.
        /// </summary>
        /// <returns>True, if download and prepare was successful, otherwise false.</returns>
        bool DownloadAndPrepareFiles();

        /// <summary>
        /// Cleanups all updater environment dirs.
        /// </summary>
        /// <returns>True, cleanup was successful, otherwise false.</returns>
        bool Cleanup();
    }
}
