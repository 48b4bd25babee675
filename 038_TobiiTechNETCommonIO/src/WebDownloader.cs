/*
 * Wraps a single WebClient: downloads go through its task-based file download, and its progress
 * events are re-raised with this downloader as sender.
 */
namespace Tobii.Tech.NETCommon.IO
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    public class WebDownloader : IWebDownloader, IDisposable
    {
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        private readonly WebClient _webClient;

        public WebDownloader()
        {
            _webClient = new WebClient();
            _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
        }

        /// <summary>
        /// Every call shares the one WebClient, which rejects a new download while another is still
        /// running.
        /// </summary>
        public async Task DownloadFileAsync(string url, string fileName)
        {
            await _webClient.DownloadFileTaskAsync(url, fileName);
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }

        public void Dispose()
        {
            _webClient.DownloadProgressChanged -= OnDownloadProgressChanged;
            _webClient.Dispose();
        }
    }
}
