/*
 * Adapts a DownloadManager to IDownloadManagerWrapper. The constructor builds the manager from the
 * name and serial-number providers, and every member forwards to it. The manager's property-change
 * notifications are re-raised from this wrapper, so listeners on the wrapper see the manager's
 * changes under the same property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Tobii.Cx.Popup.Common;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.UpdateNotifier.UpdateProcess;

namespace Tobii.UpdateNotifier.Wrappers
{
    public class DownloadManagerWrapper : IDownloadManagerWrapper, INotifyPropertyChanged
    {
        private readonly DownloadManager _manager;

        /// <summary>
        /// Relays each manager property change under the same name, with this wrapper as sender.
        /// </summary>
        private void ManagerOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            NotifyPropertyChanged(propertyChangedEventArgs.PropertyName);
        }

        public DownloadManagerWrapper(INameProvider nameProvider, ISerialNumberProvider serialNumberProvider)
        {
            _manager = new DownloadManager(nameProvider, serialNumberProvider);
            _manager.PropertyChanged += ManagerOnPropertyChanged;
        }

        public List<Software> DownloadedSoftware { get { return _manager.DownloadedSoftware; } }

        public List<Software> DownloadedSoftwareFailure { get { return _manager.DownloadedSoftwareFailure; } }

        public void Download(Software[] softwareList)
        {
            _manager.Download(softwareList);
        }

        public void Close()
        {
            _manager.Close();
        }

        /// <summary>
        /// Handlers are attached to the manager's own event, so the manager raises them and they
        /// stay attached until removed here.
        /// </summary>
        public event EventHandler AllDownloadsComplete
        {
            add
            {
                _manager.AllDownloadsComplete += value;
            }
            remove
            {
                _manager.AllDownloadsComplete -= value;
            }
        }

        public long BytesTransferred
        {
            get { return _manager.BytesTransferred; }
        }

        public long BytesToDownload
        {
            get { return _manager.BytesToDownload; }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged from this wrapper and is called for every relayed manager change.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            EventHelper.Fire(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
