namespace Tobii.GazeViewer.Recorder.Monitor
{
    using System;

    /// <summary>
    /// Defines an interface for monitors that can start and stop monitoring, and raises specific events when this happens.
    /// </summary>
    public interface IMonitor : IDisposable
    {
        #region Public Events

        /// <summary>
        /// An event that is raised when the monitoring has started.
        /// </summary>
        event EventHandler MonitoringStarted;

        /// <summary>
        /// An event that is raised when the monitoring has stopped.
        /// </summary>
        event EventHandler MonitoringStopped; 
        #endregion 
        
        /// <summary>
        /// Start monitoring. 
        /// </summary>
        void StartMonitoring();

        /// <summary>
        /// Stop monitoring. 
        /// </summary>
        void StopMonitoring();
    }
}
