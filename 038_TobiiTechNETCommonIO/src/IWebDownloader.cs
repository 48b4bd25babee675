/*
 * Downloads a URL to a file asynchronously, reporting progress through the WebClient progress
 * event type.
 */
namespace Tobii.Tech.NETCommon.IO
{
    using System.Net;
    using System.Threading.Tasks;

    public interface IWebDownloader
    {
        event DownloadProgressChangedEventHandler DownloadProgressChanged;

        Task DownloadFileAsync(string url, string fileName);
    }
}
