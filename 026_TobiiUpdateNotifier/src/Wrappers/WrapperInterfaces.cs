using System;
using System.Collections.Generic;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.Wrappers
{
    /// <summary>
    /// The update service as the update process uses it; disposing closes the connection.
    /// </summary>
    public interface ISoftwareUpdateInterfaceWrapper : IDisposable
    {
        DotNetVersionInfoRange GetRecommendedNetVersion();
        string GetNetUpgradeUrl();
        List<Software> GetSoftware(string serialNumber);
        List<Software> GetSoftwareUpdatesWithNetVersion(string serialNumber, DotNetVersionInfo netVersion, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions);
        List<Software> GetSoftwareUpdates(string serialNumber, System.Version clientVersion, List<Software> clientsCurrentSoftware, bool allowUnreleasedVersions);
        void Log(SoftwareUpdateLogItem item);
    }

    /// <summary>
    /// Downloads the installers of the selected software; AllDownloadsComplete is raised when
    /// every download has ended, well or not.
    /// </summary>
    public interface IDownloadManagerWrapper
    {
        List<Software> DownloadedSoftware { get; }
        List<Software> DownloadedSoftwareFailure { get; }
        long BytesTransferred { get; }
        long BytesToDownload { get; }

        void Download(Software[] softwareList);
        void Close();

        event EventHandler AllDownloadsComplete;
    }

    public interface IDisposablePingService : IPingService, IDisposable
    {
        /// <summary>The channel the ping goes through.</summary>
        IPingService Channel { get; }
    }

    public interface IDisposableRegistryHelper : IRegistryHelper, IDisposable
    {
    }

    /// <summary>
    /// The ping service of the mock server: always answers.
    /// </summary>
    public class MockPingService : IDisposablePingService, System.ServiceModel.ICommunicationObject
    {
        public bool Ping()
        {
            return true;
        }

        public IPingService Channel
        {
            get { return this; }
        }

        public System.ServiceModel.CommunicationState State
        {
            get { return System.ServiceModel.CommunicationState.Opened; }
        }

        public void Dispose()
        {
        }

        #region ICommunicationObject: always open

        public event EventHandler Closed;
        public event EventHandler Closing;
        public event EventHandler Faulted;
        public event EventHandler Opened;
        public event EventHandler Opening;
        public void Abort() { }
        public IAsyncResult BeginClose(AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginOpen(AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public void Close() { }
        public void Close(TimeSpan timeout) { }
        public void EndClose(IAsyncResult result) { }
        public void EndOpen(IAsyncResult result) { }
        public void Open() { }
        public void Open(TimeSpan timeout) { }

        #endregion
    }
}
