/*
 * Lists the server calls the updater makes: repointing the base URL, fetching four version
 * descriptors, and downloading a file to a local path.
 */
namespace Briteza.Phoenix.Updater.Models.Client
{
    /// <summary>
    /// Defines server service calls.
    /// </summary>
    internal interface IServiceClient
    {
        bool UpdateUrl(string serverUrl);

        ServerVersionResponse GetCurrentInstaller();

        ServerVersionResponse GetCurrentVersion();

        ServerVersionResponse GetCurrentUpdater();

        ServerVersionResponse GetNeuralClassifiers();

        void DownloadFile(string link, string destination);
    }
}
