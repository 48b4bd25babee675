using System;

namespace Tobii.GazeViewer.Recorder.Monitor
{
    /// <summary>
    /// Monitors a recording for auto stop.
    /// </summary>
    public class RecordingMonitor : IMonitor
    {
        #region Fields and Consts

        private readonly TimeMonitor _timerMonitor;

        private readonly DriveMonitor _driveMonitor;

        private bool _disposed; 
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Private so that the one shared Instance owns a single time and drive monitor.
        /// </summary>
        private RecordingMonitor()
        {
            this._timerMonitor = new TimeMonitor();
            this._driveMonitor = new DriveMonitor();
        }

        #endregion
        #region Singleton Creation

        /// <summary>
        /// Lazy creates the instance on first use and is thread-safe by default.
        /// </summary>
        private static readonly Lazy<RecordingMonitor> SingletonInstance = new Lazy<RecordingMonitor>(() => new RecordingMonitor()); 
        #endregion

        #region Public Events

        /// <summary>
        /// An event that is raised when the monitoring has started.
        /// </summary>
        public event EventHandler MonitoringStarted;

        /// <summary>
        /// An event that is raised when the monitoring has stopped.
        /// </summary>
        public event EventHandler MonitoringStopped; 
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets an instance of the recording monitor.
        /// </summary>
        public static RecordingMonitor Instance
        {
            get
            {
                return SingletonInstance.Value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum time that can pass since the start of a recording, in milliseconds.
        /// </summary>
        public double MaximumRecordingLengthInMilliseconds
        {
            get
            {
                return this._timerMonitor.TotalMonitoringTimeInMilliseconds;
            }

            set
            {
                this._timerMonitor.TotalMonitoringTimeInMilliseconds = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the disk on which the application stores recordings.
        /// </summary>
        public string DiskName
        {
            get
            {
                return this._driveMonitor.DriveName;
            }

            set
            {
                this._driveMonitor.DriveName = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum amount of free disk space, in bytes, required in order to keep recording.
        /// </summary>
        public long MinimumFreeDiskSpaceInBytes
        {
            get
            {
                return this._driveMonitor.MinimumFreeDiskSpaceInBytes;
            }

            set
            {
                this._driveMonitor.MinimumFreeDiskSpaceInBytes = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Starts monitoring.
        /// </summary>
        public void StartMonitoring()
        {
            // Both children funnel into OnStopMonitoring, so whichever limit is hit first stops
            // the whole monitor.
            this._timerMonitor.MonitoringStopped += this.OnStopMonitoring;
            this._driveMonitor.MonitoringStopped += this.OnStopMonitoring;

            this._timerMonitor.StartMonitoring();
            this._driveMonitor.StartMonitoring();

            this.FireEvent(this.MonitoringStarted);
        }

        /// <summary>
        /// Stops monitoring.
        /// </summary>
        public void StopMonitoring()
        {
            // Unsubscribe before stopping the children; otherwise each child's own stop event
            // would call back into StopMonitoring and recurse.
            this._timerMonitor.MonitoringStopped -= this.OnStopMonitoring;
            this._driveMonitor.MonitoringStopped -= this.OnStopMonitoring;

            this._timerMonitor.StopMonitoring();
            this._driveMonitor.StopMonitoring();

            // Raised on every stop, requested or automatic, and on the thread that triggered it.
            this.FireEvent(this.MonitoringStopped);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes both child monitors; the singleton cannot be recreated afterwards, as the Lazy
        /// value stays.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                this._timerMonitor.Dispose();
                this._driveMonitor.Dispose();
            }

            this._disposed = true;
        }

        private void OnStopMonitoring(object sender, EventArgs args)
        {
            this.StopMonitoring();
        }

        private void FireEvent(EventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, new EventArgs());
            }
        }

        #endregion
    }
}
