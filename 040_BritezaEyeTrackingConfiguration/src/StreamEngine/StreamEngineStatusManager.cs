namespace Briteza.EyeTracking.Configuration.StreamEngine
{
    using System;
    using System.Diagnostics;
    using Common.Logging;
    using Common.Utils;
    using Briteza.Shared.Common.Utilities;
    using Core.EyeTracker.StreamEngine;
    using Managers;
    using Tobii.StreamEngine.Net;
    using ConnectionChangedEventArgs = Core.EyeTracker.ConnectionChangedEventArgs;

    /// <summary>
    /// Used for monitoring the status of the eye tracker and trigger appropriate methods on a given eye tracker manager.
    /// </summary>
    /// <seealso cref="DisposableBase"/>
    /// <seealso cref="IStatusManager"/>
    public class StreamEngineStatusManager : DisposableBase, IStatusManager
    {
        private const string ClassId = nameof(StreamEngineStatusManager);

        private readonly ILog _log;

        // Lock object for the running state as it can be modified by several thread who all are trying to start and stop.
        private readonly object _isRunningLock = new object();

        private readonly IStreamEngineEyeTracker _streamEngineEyeTracker;

        /// <summary>
        /// Read and written only under _isRunningLock. It keeps the connection handler from being
        /// subscribed more than once.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Captured at construction. It is refreshed on connection changes only while the manager
        /// is running; updates that arrive while stopped are missed.
        /// </summary>
        private IEyeTracker _nativeEyeTracker;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamEngineStatusManager"/> class.
        /// </summary>
        /// <param name="log">The <see cref="ILog"/> instance that should be used for logging.</param>
        /// <param name="streamEngineEyeTracker">The eye tracker that should be monitored.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="streamEngineEyeTracker"/> was null.</exception>
        public StreamEngineStatusManager(ILog log, IStreamEngineEyeTracker streamEngineEyeTracker)
        {
            _log = log;
            _log.TraceCallerData(ClassId);

            _streamEngineEyeTracker = streamEngineEyeTracker ?? throw new ArgumentNullException(nameof(streamEngineEyeTracker));

            _nativeEyeTracker = _streamEngineEyeTracker.NativeEyeTracker;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has connection to a native eye tracker.
        /// </summary>
        private bool IsConnected => _nativeEyeTracker != null;

        /// <inheritdoc/>
        public void Start()
        {
            _log.DebugCallerData(ClassId);

            lock (_isRunningLock)
            {
                // If we are already running, there is no point in trying to start again.
                if (_isRunning)
                {
                    return;
                }

                // Subscribing inside the lock means concurrent Start calls add the handler only
                // once. A second subscription would run it twice per event.
                _streamEngineEyeTracker.ConnectionChanged += OnEyeTrackerConnectionChanged;

                _isRunning = true;
            }
        }

        /// <inheritdoc/>
        public void Stop()
        {
            _log.DebugCallerData(ClassId);

            lock (_isRunningLock)
            {
                // If we aren't running, there is no point in trying to stop again.
                if (!_isRunning)
                {
                    return;
                }

                if (_streamEngineEyeTracker != null)
                {
                    // Mirrors the subscription in Start, under the same lock, so Start and Stop
                    // can alternate any number of times.
                    _streamEngineEyeTracker.ConnectionChanged -= OnEyeTrackerConnectionChanged;
                }

                _isRunning = false;
            }
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposeManaged">True if the dispose manages objects should be disposed.</param>
        [DebuggerStepThrough]
        protected override void Dispose(bool disposeManaged)
        {
            _log.DebugCallerData(ClassId);

            base.Dispose(disposeManaged);

            // Stop returns early when not running, so disposing after an explicit Stop does
            // nothing more.
            Stop();
        }

        /// <summary>
        /// Invoked when the eye tracker's connection state changes.
        /// </summary>
        /// <param name="sender">sender of the event.</param>
        /// <param name="e">eye tracker connection info.</param>
        private void OnEyeTrackerConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            _log.DebugCallerData(ClassId, $"Connected='{e.Connected}' DeviceInformation='{e.DeviceInformation}'");

            _nativeEyeTracker = _streamEngineEyeTracker.NativeEyeTracker;
        }
    }
}
