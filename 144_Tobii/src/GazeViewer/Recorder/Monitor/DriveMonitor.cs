/*
 * Polls the free space of one drive on a thread-pool timer while monitoring is on. It stops itself
 * and shows a message box when the space cannot be read or falls to the configured minimum.
 * StartMonitoring makes the timer fire at once, and each tick that finds enough space re-arms the
 * timer for a single tick one interval later. _syncRoot guards _monitoring together with every
 * timer change, so a tick that finishes after StopMonitoring or Dispose does not re-arm.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Threading;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.Utils;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Recorder.Monitor
{
    public class DriveMonitor : IMonitor, IDisposable
    {
        /// <summary>
        /// Interval in milliseconds, used as the period on start and as the delay before each
        /// re-armed tick.
        /// </summary>
        private const int UpdateRate = 1000;
        private readonly Timer _timer;
        private readonly LocalizedResourceManager _localizedResourceManager;
        private readonly object _syncRoot = new object();
        private bool _disposed;
        private bool _monitoring;
        private string _driveName;

        public DriveMonitor()
        {
            _localizedResourceManager = LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager;
            // Created stopped: the infinite due time means no tick runs until StartMonitoring
            // changes it.
            _timer = new Timer(OnTimerTick, null, Timeout.Infinite, UpdateRate); 
        }

        public event EventHandler MonitoringStarted;
        public event EventHandler MonitoringStopped;

        public string DriveName
        {
            get { return _driveName; }
            set { _driveName = DriveUtilities.ValidateDriveName(value); }
        }

        /// <summary>
        /// Compared inclusively with the free space, so at the default of 0 monitoring stops only
        /// when the drive reports no free bytes.
        /// </summary>
        public long MinimumFreeDiskSpaceInBytes { get; set; }

        private string ApplicationName
        {
            get { return _localizedResourceManager.GetTranslation("Application.GazeViewer.Name"); }
        }

        private string DiskNotFoundError
        {
            get { return _localizedResourceManager.GetTranslation("Error.DiskNotFound"); }
        }

        private string InsufficientSpaceToRecordError
        {
            get
            {
                // The translated template receives the drive name and the formatted minimum as its
                // two format arguments.
                return
                    string.Format(CultureInfo.InvariantCulture,
                        _localizedResourceManager.GetTranslation("Error.Record.InsufficientSpace"),
                        DriveName, Utilities.GetBytesAsFormattedString(MinimumFreeDiskSpaceInBytes));
            }
        }

        public void StartMonitoring()
        {
            lock (_syncRoot)
            {
                _monitoring = true;
                // A due time of 0 runs the first tick at once on a pool thread.
                _timer.Change(0, UpdateRate);
            }
            // The event is raised after the lock is released, so handlers do not run while
            // _syncRoot is held.
            FireEvent(MonitoringStarted);
        }

        public void StopMonitoring()
        {
            lock (_syncRoot)
            {
                _monitoring = false;
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            FireEvent(MonitoringStopped);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Clearing _monitoring under the same lock keeps a running tick from calling
                // Change on the disposed timer; MonitoringStopped is not raised on dispose.
                lock (_syncRoot)
                {
                    _monitoring = false;
                    _timer.Dispose();
                }
            }

            _disposed = true;
        }

        private long GetFreeDiskSpace()
        {
            try
            {
                return DriveUtilities.GetFreeDriveSpace(DriveName);
            }
            catch (Exception e)
            {
                Log.Error("Could not get the amount of free disk space.", e);

                var message = DiskNotFoundError + " " + DriveName;

                // Stopping before the message box means no further ticks run while the box waits
                // for the user.
                StopMonitoring();

                MessageBox.Show(message, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);

                // A negative result makes the calling tick return without re-arming the timer.
                return -1;
            }
        }

        private void OnTimerTick(object state)
        {
            try
            {
                var freeSpace = GetFreeDiskSpace();
                if (freeSpace < 0)
                {
                    return;
                }

                // For example, with a minimum of 500 MB, a drive reporting exactly 500 MB free
                // stops monitoring.
                if (freeSpace <= MinimumFreeDiskSpaceInBytes)
                {
                    StopMonitoring();

                    MessageBox.Show(InsufficientSpaceToRecordError, ApplicationName,
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK,
                        MessageBoxOptions.ServiceNotification);
                    return;
                }
            }
            catch (IOException e)
            {
                // An IOException is only logged, and execution falls through to the re-arm below,
                // so polling continues.
                Log.Error(e.Message, e);
            }

            lock (_syncRoot)
            {
                if (_monitoring)
                {
                    // Replaces the period with one tick an interval after this one finishes, and
                    // only while monitoring is still set.
                    _timer.Change(UpdateRate, Timeout.Infinite);
                }
            }
        }

        private void FireEvent(EventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                // The caller copied the handler into the parameter, so the null check and the call
                // use the same delegate even if subscribers change meanwhile.
                eventHandler(this, new EventArgs());
            }
        }
    }
}
