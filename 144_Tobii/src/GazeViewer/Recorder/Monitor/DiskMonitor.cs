/*
 * Watches free space on one drive while monitoring is on, checking it about once a second on a
 * thread-pool timer. StartMonitoring arms the timer. Each tick reads the drive's free space. If
 * the space is at or below MinimumFreeDiskSpaceInBytes, or the drive isn't found, the tick stops
 * monitoring and shows a message box; otherwise it re-arms the timer for one more tick. _timerLock
 * guards _monitoring together with the timer, so stopping, disposing and a running tick don't
 * race.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Tobii.GazeViewer.Common;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Recorder.Monitor
{
    public class DiskMonitor : IMonitor, IDisposable
    {
        private const int UpdateRate = 1000;
        private readonly Timer _timer;
        private readonly LocalizedResourceManager _localizedResourceManager;
        private bool _disposed;
        private readonly object _timerLock = new object();
        private bool _monitoring;
        private string _diskName;
        public DiskMonitor()
        {
            _localizedResourceManager = LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager;
            // Created dormant: the infinite due time means no tick runs until StartMonitoring
            // calls Change.
            _timer = new Timer(OnTimerTick, null, Timeout.Infinite, UpdateRate);
        }

        #region IMonitor
        public event EventHandler MonitoringStarted;
        public event EventHandler MonitoringStopped;

        public string DiskName
        {
            get { return _diskName; }
            set
            {
                // Normalizes to the root form DriveInfo.Name uses, so "C" and "C:" both become
                // "C:\"; a value already containing ":\" is kept as given.
                string trailingDisk = value;
                if (!value.Contains(@":\"))
                {
                    trailingDisk = trailingDisk.TrimEnd(':') + @":\";
                }
                _diskName = trailingDisk;
            }
        }
        public long MinimumFreeDiskSpaceInBytes { get; set; }
        #endregion IMonitor;
        
        #region private properties
        private string ApplicationName
        {
            get { return _localizedResourceManager.GetTranslation("Application.GazeViewer.Name", CultureInfo.CurrentCulture); }
        }

        private string DiskNotFoundError
        {
            get { return _localizedResourceManager.GetTranslation("Error.DiskNotFound", CultureInfo.CurrentCulture); }
        }

        private string InsufficientSpaceToRecordError
        {
            get { return string.Format(CultureInfo.InvariantCulture, _localizedResourceManager.GetTranslation("Error.Record.InsufficientSpace", CultureInfo.CurrentCulture), DiskName, Utilities.GetBytesAsFormattedString(MinimumFreeDiskSpaceInBytes)); }
        }
        #endregion
        
        #region public methods
        public void StartMonitoring()
        {
            lock (_timerLock)
            {
                _monitoring = true;
                // Due time 0 runs the first check at once; later ticks re-arm themselves as
                // one-shots from OnTimerTick.
                _timer.Change(0, UpdateRate);
            }
            FireEvent(MonitoringStarted);
        }

        public void StopMonitoring()
        {
            lock (_timerLock)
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
        #endregion public methods

        #region private methods
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // With disposing false only the flag is set; the timer is released only on the
            // explicit Dispose path.
            if (disposing)
            {
                lock (_timerLock)
                {
                    // Cleared under the lock so a tick already running sees it and doesn't call
                    // Change on the disposed timer.
                    _monitoring = false;
                    _timer.Dispose();
                }
            }
            _disposed = true;
        }
        private long GetFreeDiskSpace()
        {
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                // Only a ready drive whose name matches DiskName, ignoring case, counts; an
                // unready drive is treated as not found.
                if (driveInfo.IsReady && string.Equals(driveInfo.Name, DiskName, StringComparison.OrdinalIgnoreCase))
                {
                    return driveInfo.TotalFreeSpace;
                }
            }

            string diskNotFound = DiskNotFoundError + " " + DiskName;
            // Stops before the message box, which blocks this timer thread until dismissed; the
            // exception then tells OnTimerTick not to re-arm.
            StopMonitoring();
            MessageBox.Show(diskNotFound, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
            throw new DriveNotFoundException(diskNotFound);
        }

        private void OnTimerTick(object state)
        {
            try
            {
                // With the default minimum of 0, this stops only once the drive is completely
                // full.
                if (GetFreeDiskSpace() <= MinimumFreeDiskSpaceInBytes)
                {
                    StopMonitoring();
                    MessageBox.Show(InsufficientSpaceToRecordError, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
                    return;
                }
            }
            catch (DriveNotFoundException exception)
            {
                // DriveNotFoundException derives from IOException, so it must be caught first; it
                // returns without re-arming because GetFreeDiskSpace has already stopped
                // monitoring.
                Log.Error(exception.Message, exception);
                return;
            }
            catch (IOException exception)
            {
                // Other I/O errors are logged and fall through, so monitoring goes on with the
                // next tick.
                Log.Error(exception.Message, exception);
            }
            lock (_timerLock)
            {
                if (_monitoring)
                {
                    // One-shot re-arm: the next check starts a full UpdateRate after this one
                    // ends, so slow checks never overlap; skipped if a stop happened meanwhile.
                    _timer.Change(UpdateRate, Timeout.Infinite);
                }
            }
        }

        private void FireEvent(EventHandler eventHandler)
        {
            // The caller passes the event's current delegate, so null here means no subscribers
            // and nothing is raised.
            if (eventHandler != null)
            {
                eventHandler(this, new EventArgs());
            }
        }
        #endregion private methods
    }
}
