using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Tobii.Cx.Popup.Common;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    /// <summary>
    /// Downloads the recommended versions of the given software one after the other into the
    /// product's download folder, setting each one's TempFilePath to its file. Failed downloads
    /// are reported to the update service under the device's serial number.
    /// </summary>
    public class DownloadManager : INotifyPropertyChanged
    {
        private readonly INameProvider _nameProvider;
        private readonly ISerialNumberProvider _serialNumberProvider;
        private readonly object _lock = new object();
        private Queue<Software> _queue = new Queue<Software>();
        private DownloadJob _currentJob;
        private long _bytesTransferred;
        private long _bytesToDownload;
        private long _bytesOfCompletedJobs;

        public DownloadManager(INameProvider nameProvider, ISerialNumberProvider serialNumberProvider)
        {
            _nameProvider = nameProvider;
            _serialNumberProvider = serialNumberProvider;
            DownloadedSoftware = new List<Software>();
            DownloadedSoftwareFailure = new List<Software>();
        }

        public List<Software> DownloadedSoftware { get; private set; }

        public List<Software> DownloadedSoftwareFailure { get; private set; }

        public long BytesTransferred
        {
            get { return _bytesTransferred; }
            private set
            {
                _bytesTransferred = value;
                NotifyPropertyChanged("BytesTransferred");
            }
        }

        public long BytesToDownload
        {
            get { return _bytesToDownload; }
            private set
            {
                _bytesToDownload = value;
                NotifyPropertyChanged("BytesToDownload");
            }
        }

        public event EventHandler AllDownloadsComplete;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts downloading the list from the beginning; a download already running is stopped.
        /// </summary>
        public void Download(Software[] softwareList)
        {
            lock (_lock)
            {
                StopCurrentJob();
                DownloadedSoftware = new List<Software>();
                DownloadedSoftwareFailure = new List<Software>();
                _queue = new Queue<Software>(softwareList);
                _bytesOfCompletedJobs = 0;
                BytesTransferred = 0;
                BytesToDownload = softwareList.Sum(s => s.TotalBytes);
            }

            StartNext();
        }

        /// <summary>
        /// Stops the running download and drops the ones not started.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                _queue.Clear();
                StopCurrentJob();
            }
        }

        private void StartNext()
        {
            DownloadJob job;
            lock (_lock)
            {
                if (_queue.Count == 0)
                {
                    job = null;
                }
                else
                {
                    var software = _queue.Dequeue();
                    software.IsDownloading = true;
                    job = _currentJob = new DownloadJob(software, GetDestination(software));
                    job.DownloadProgressChanged += OnDownloadProgressChanged;
                    job.DownloadCompleted += OnDownloadCompleted;
                }
            }

            if (job == null)
            {
                EventHelper.Fire(AllDownloadsComplete, this, EventArgs.Empty);
                return;
            }

            Log.Info("Downloading " + job.SoftwareItem.Name + " to " + job.Destination);
            try
            {
                job.Start();
            }
            catch (Exception e)
            {
                Log.Error("Could not start the download of " + job.SoftwareItem.Name, e);
                EndJob(job, false, e.Message);
            }
        }

        private string GetDestination(Software software)
        {
            var fileName = Path.GetFileName(new Uri(software.RecommendedVersion.FileLocation).LocalPath);
            return Path.Combine(PathsAndConstants.GetUpdateNotifierDownloadFolder(software, true, _nameProvider.UpdateNotifierProductName), fileName);
        }

        private void OnDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            var job = (DownloadJob)sender;
            if (e.TotalBytesToReceive > 0)
            {
                job.SoftwareItem.TotalBytes = e.TotalBytesToReceive;
            }

            job.SoftwareItem.TransferredBytes = e.BytesReceived;
            BytesTransferred = _bytesOfCompletedJobs + e.BytesReceived;
        }

        private void OnDownloadCompleted(object sender, EventArgs e)
        {
            var job = (DownloadJob)sender;
            EndJob(job, job.Error == null && !job.Cancelled, job.Error?.Message);
        }

        private void EndJob(DownloadJob job, bool succeeded, string error)
        {
            var software = job.SoftwareItem;
            software.IsDownloading = false;
            lock (_lock)
            {
                if (job != _currentJob)
                {
                    return;
                }

                _currentJob = null;
                _bytesOfCompletedJobs += software.TotalBytes;
                if (succeeded)
                {
                    software.TempFilePath = job.Destination;
                    DownloadedSoftware.Add(software);
                }
                else
                {
                    DownloadedSoftwareFailure.Add(software);
                }
            }

            job.Dispose();
            if (!succeeded)
            {
                Log.Warn("Download of " + software.Name + " failed: " + error);
                DbLog.Log("Download of " + software.Name + " from " + software.RecommendedVersion.FileLocation + " failed: " + error, _serialNumberProvider.SerialNumber);
            }

            StartNext();
        }

        private void StopCurrentJob()
        {
            if (_currentJob != null)
            {
                _currentJob.DownloadCompleted -= OnDownloadCompleted;
                _currentJob.Dispose();
                _currentJob.SoftwareItem.IsDownloading = false;
                _currentJob = null;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            EventHelper.Fire(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
