/*
 * Downloads the recommended version of one software item to a local file in the background. The
 * constructor hooks a WebClient's progress and completion events to handlers that re-raise them as
 * this job's own events. Start begins the transfer, and the completion handler stores Completed,
 * Cancelled and Error before signalling. Dispose detaches progress reporting, cancels any running
 * transfer and releases the client.
 */
using System;
using System.ComponentModel;
using System.Net;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    public class DownloadJob : IDisposable
    {
        private readonly WebClient _webClient;

        public DownloadJob(Software software, string destination)
        {
            SoftwareItem = software;
            Destination = destination;

            // OR-ing adds TLS 1.2 to the process-wide protocol setting while keeping the protocols
            // already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            _webClient = new WebClient();
            _webClient.DownloadProgressChanged += WebClientOnDownloadProgressChanged;
            _webClient.DownloadFileCompleted += WebClientOnDownloadFileCompleted;
        }

        public Software SoftwareItem { get; private set; }
        public string Destination { get; private set; }
        /// <summary>
        /// Becomes true once the transfer ends, even on cancellation or failure, so check Cancelled
        /// and Error before using the file.
        /// </summary>
        public bool Completed { get; private set; }
        public bool Cancelled { get; private set; }
        public Exception Error { get; private set; }

        public event EventHandler DownloadCompleted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public void Start()
        {
            _webClient.DownloadFileAsync(new Uri(SoftwareItem.RecommendedVersion.FileLocation),
                Destination);
        }

#region IDisposable Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _webClient.DownloadProgressChanged -= WebClientOnDownloadProgressChanged;
                // The completion handler stays attached, so cancelling here can still raise
                // DownloadCompleted with Cancelled true.
                _webClient.CancelAsync();
                _webClient.Dispose();
            }
        }

#endregion

        private void WebClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            EventHelper.Fire(DownloadProgressChanged, this, e);
        }

        private void WebClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Completed = true;
            Cancelled = e.Cancelled;
            Error = e.Error;
            EventHelper.Fire(DownloadCompleted, this, EventArgs.Empty);
        }
    }
}
