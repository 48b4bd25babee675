namespace Tobii.GazeViewer.Recorder.Monitor
{
    using System;
    using System.Globalization;
    using System.Timers;
    using System.Windows;

    using ZalreRia.SharedComponents.Localization;

    /// <summary>
    /// A monitor that monitors the amount of time has passed since monitoring has started.
    /// </summary>
    public class TimeMonitor : IMonitor
    {
        #region Fields and Consts

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers of
        /// MonitoringStopped may run off the UI thread.
        /// </summary>
        private readonly Timer _timer;

        private readonly LocalizedResourceManager _localizedResourceManager;

        private bool _disposed;
        /// <summary>
        /// -1 marks an unset limit; StartMonitoring throws until a value of zero or more is
        /// assigned.
        /// </summary>
        private double _totalMonitoringTimeInMilliseconds = -1;
        #endregion

        #region Constructors and Destructors

        public TimeMonitor()
        {
            this._localizedResourceManager = Common.LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager;

            this._timer = new Timer();

            this._timer.Elapsed += this.TimerElapsed;
            this._timer.AutoReset = false;
        } 
        #endregion

        #region Public Events

        /// <summary>
        /// An event that is raised when the monitoring has started.
        /// </summary>
        public event EventHandler MonitoringStarted;

        /// <summary>
        /// An event that is raised when the monitoring has stopped, either due to an external request or because the monitored time has elapsed.
        /// </summary>
        public event EventHandler MonitoringStopped; 
        #endregion

        #region Public Properties

        /// <summary>
        /// The amount of time that can pass since monitoring starts, in milliseconds.
        /// </summary>
        public double TotalMonitoringTimeInMilliseconds
        {
            get
            {
                return this._totalMonitoringTimeInMilliseconds;
            }

            set
            {
                this._totalMonitoringTimeInMilliseconds = value;
                // Assigning the Interval of a running timer restarts its count, so setting a new
                // limit during monitoring resets the remaining time.
                this._timer.Interval = value;
            }
        } 
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Start monitoring.
        /// </summary>
        public void StartMonitoring()
        {
            // Zero passes this check, but the timer rejects a zero interval when it is assigned.
            if (this.TotalMonitoringTimeInMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(string.Empty, "TotalMonitoringTimeInMilliseconds has an invalid value: " + this.TotalMonitoringTimeInMilliseconds);
            }

            // AutoReset is false, so the timer fires once per start and a limit stops only one
            // recording.
            this._timer.Start();
            this.FireEvent(this.MonitoringStarted);
        }

        /// <summary>
        /// Stop monitoring.
        /// </summary>
        public void StopMonitoring()
        {
            this._timer.Stop();
            this.FireEvent(this.MonitoringStopped);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Methods

        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                this._timer.Dispose();
            }

            this._disposed = true;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Raised before the message is shown, so the recording stops without waiting for the
            // user to close the box.
            this.FireEvent(this.MonitoringStopped);

            // This could probably be achieved without the new TimeSpan instance, but it makes the code a little bit clearer, and the performance impact is not real on a desktop computer
            var timeSpan = TimeSpan.FromMilliseconds(this.TotalMonitoringTimeInMilliseconds);
            string timeInWords;

            // Picks the largest unit that is at least 1; 90000 ms gives "1.5" with the Minutes
            // text, since the Total values are fractional.
            if (timeSpan.TotalDays >= 1)
            {
                timeInWords = timeSpan.TotalDays + " " + this._localizedResourceManager.GetTranslation(timeSpan.TotalDays > 1 ? "Days" : "Day");
            }
            else if (timeSpan.TotalHours >= 1)
            {
                timeInWords = timeSpan.TotalHours + " " + this._localizedResourceManager.GetTranslation(timeSpan.TotalHours > 1 ? "Hours" : "Hour");
            }
            else if (timeSpan.TotalMinutes >= 1)
            {
                timeInWords = timeSpan.TotalMinutes + " " + this._localizedResourceManager.GetTranslation(timeSpan.TotalMinutes > 1 ? "Minutes" : "Minute");
            }
            else if (timeSpan.TotalSeconds >= 1)
            {
                timeInWords = timeSpan.TotalSeconds + " " + this._localizedResourceManager.GetTranslation(timeSpan.TotalSeconds > 1 ? "Seconds" : "Second");
            }
            else
            {
                timeInWords = timeSpan.TotalMilliseconds + " " + this._localizedResourceManager.GetTranslation(timeSpan.TotalMilliseconds > 1 ? "Milliseconds" : "Millisecond");
            }

            // ServiceNotification shows the box without an owner window, which allows it from this
            // timer thread.
            MessageBox.Show(
                            string.Format(CultureInfo.InvariantCulture, this._localizedResourceManager.GetTranslation("Error.Record.MaxTimeReached"), timeInWords),
                            this._localizedResourceManager.GetTranslation("Application.GazeViewer.Name"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk,
                            MessageBoxResult.OK,
                            MessageBoxOptions.ServiceNotification);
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
