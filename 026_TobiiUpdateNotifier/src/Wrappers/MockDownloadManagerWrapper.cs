/*
 * Stands in for the download manager without any transfer. Download finishes synchronously: it
 * records the requested list as downloaded and raises property changes for the list and both byte
 * counts. It then raises AllDownloadsComplete before it returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.Wrappers
{
    public class MockDownloadManagerWrapper : IDownloadManagerWrapper, INotifyPropertyChanged
    {

        public MockDownloadManagerWrapper()
        {
            // Stays empty, as nothing here ever fails; DownloadedSoftware stays null until the
            // first Download call.
            DownloadedSoftwareFailure = new List<Software>();
        }

        public List<Software> DownloadedSoftware
        {
            get; private set;
        }

        public List<Software> DownloadedSoftwareFailure
        {
            get; private set;
        }

        public void Download(Software[] softwareList)
        {
            // A null array makes the List constructor throw ArgumentNullException before any event
            // is raised.
            DownloadedSoftware = new List<Software>(softwareList);
            NotifyPropertyChanged("DownloadedSoftware");
            NotifyPropertyChanged("BytesToDownload");
            NotifyPropertyChanged("BytesTransferred");
            EventHandler handler = AllDownloadsComplete;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public void Close() {}

        public event EventHandler AllDownloadsComplete;

        public long BytesTransferred
        {
            // Both counts are 1, so a progress ratio computed from them reads as complete.
            get { return 1; }
        }

        public long BytesToDownload
        {
            get { return 1; }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            EventHelper.Fire(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
