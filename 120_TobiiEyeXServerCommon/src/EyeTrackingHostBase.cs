using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Events;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.StateComponents;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// Base class for implementation of an eye tracking host. It should implement the
    /// static <see cref="HostFactory"/> ability to create an instance.
    /// </summary>
    public abstract class EyeTrackingHostBase : DisposableBase, IEyeTrackingHost
    {
        /// <summary>
        /// Gets the current host state.
        /// </summary>
        public abstract EyeTrackingHostState State { get; }

        /// <summary>
        /// Gets the current configuration status.
        /// </summary>
        public abstract ConfigurationStatus ConfigurationStatus { get; }

        /// <summary>
        /// Gets information about the current EyeTracker in use.
        /// </summary>
        public abstract EyeTrackerInfo EyeTrackerInfo { get; }

        /// <summary>
        /// Gets or sets a value indicating whether configuration is active.
        /// </summary>
        public abstract bool Configuring { get; set; }

        /// <summary>
        /// To be dreprecated
        /// </summary>
        public IEnumerable<Capability> Capabilities { get; protected set; }

        /// <summary>
        /// Raised when the host has eye data for the client.
        /// </summary>
        public event EventHandler<EyeDataEventArgs> EyeData;

        /// <summary>
        /// Raised when the host has raw presence data for the client.
        /// </summary>
        public event EventHandler<RawPresenceDataEventArgs> RawPresenceData;

        /// <summary>
        /// Raised when the host state has changed. E.g. Startup --> Tracking.
        /// </summary>
        public event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Raised when the information about the used Eye Tracker has changed.
        /// </summary>
        public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;

        /// <summary>
        /// Raised when the configuration status has changed.
        /// </summary>
        public event EventHandler<GenericEventArgs<ConfigurationStatus>> ConfigurationStatusChanged;

        /// <summary>
        /// Raised when the host has head pose data for the client.
        /// </summary>
        public event EventHandler<HeadDataEventArgs> HeadPoseData;

        /// <summary>
        /// Raised when the config process has exited.
        /// </summary>
        public event EventHandler<ConfigLauncher.ConfigApplicationExitEventArgs> ApplicationExit;

        /// <summary>
        /// Raised when the available capabilities changes.
        /// </summary>
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;

        /// <summary>
        /// Raised when the configurable area changes so the track box need to be updated.
        /// </summary>
        public event Action TrackingSpaceChanged;

        /// <summary>
        /// Raised when there's an error with the tracker
        /// </summary>
        public event EventHandler<TrackerErrorEventArgs> TrackerError;

        /// <summary>
        /// Callback for sending the configuration status to clients.
        /// </summary>
        /// <param name="status">The configuration status.</param>
        protected void RaiseConfigurationStatusChanged(ConfigurationStatus status)
        {
            // The status is only passed to handlers, not stored, so the derived host must also
            // make its ConfigurationStatus property return the new value.
            ConfigurationStatusChanged.Raise(this, new GenericEventArgs<ConfigurationStatus>(status));
        }

        /// <summary>
        /// Callback for sending the eye tracking info to clients.
        /// </summary>
        /// <param name="eyeTrackerInfo"></param>
        protected void RaiseEyeTrackerInfoChanged(EyeTrackerInfo eyeTrackerInfo)
        {
            // Handlers receive the EyeTrackerInfo value itself rather than an EventArgs wrapper;
            // EyeTrackingInfoProvider subscribes with a handler that takes EyeTrackerInfo and
            // depends on this signature.
            EyeTrackerInfoChanged.Raise(this, eyeTrackerInfo);
        }

        /// <summary>
        /// Callback for sending the eye data to clients.
        /// </summary>
        /// <param name="eyeData">Information about the eyes.</param>
        protected void RaiseEyeData(EyeInfoData eyeData)
        {
            // Each call creates a new EyeDataEventArgs, so a handler that keeps the args does not
            // see them replaced by the next sample.
            EyeData.Raise(this, new EyeDataEventArgs(eyeData));
        }

        /// <summary>
        /// Callback for sending the raw presence data to clients.
        /// </summary>
        /// <param name="rawPresenceData">Information about the presence</param>
        protected void RaiseRawPresenceData(RawPresenceData rawPresenceData)
        {
            // Each call creates a new RawPresenceDataEventArgs around the given data, and handlers
            // see this host as the sender.
            RawPresenceData.Raise(this, new RawPresenceDataEventArgs(rawPresenceData));
        }

        /// <summary>
        /// Callback for sending the host status to clients.
        /// </summary>
        /// <param name="state">The new state.</param>
        protected void RaiseStateChanged(EyeTrackingHostState state)
        {
            // The args carry only the new state, not the previous one. The base stores nothing, so
            // the derived State property must be updated to match.
            StateChanged.Raise(this, new EyeTrackingHostStateChangedEventArgs(state));
        }

        /// <summary>
        /// Start streaming eye tracking information. To specify which eyes should be used see
        /// <see cref="SetTrackedEyes"/>.
        /// </summary>
        public virtual void Start()
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
        }

        /// <summary>
        /// Starts eye tracker using specified component and factory.
        /// </summary>
        /// <param name="component">State component describing eye tracker.</param>
        /// <param name="eyeTrackingEngineFactory">Eye tracking engine.</param>
        public void Start(ITrackerComponent component, IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
            Start();
        }

        /// <summary>
        /// Stop streaming eye tracking information.
        /// </summary>
        public virtual void Stop()
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
        }

        /// <summary>
        /// Restart eye tracker using specified component.
        /// </summary>
        /// <param name="component">State component describing eye tracker.</param>
        public void Restart(ITrackerComponent component)
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
        }

        /// <summary>
        /// Returns true if host was needed to run and is providing data. 
        /// </summary>
        /// <returns>
        /// <c>true</c> if the instance is running; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRunning()
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
            return false;
        }

        /// <summary>
        /// Only enable eye tracking here, gaze mapping, the algorithm that makes use of the raw eye tracking data, is not yet enabled.
        /// Should be enabled after configuration.
        /// </summary>
        public virtual void EnableEyeTracking()
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
        }

        /// <summary>
        /// Disable specific eye tracking stream.
        /// </summary>
        /// <param name="streamType">Type of stream to disable.</param>
        public virtual void DisableStream(StreamTypeBits streamType)
        {
            // This base supports no per-stream control. The method is virtual, so a derived host
            // that supports streams overrides this and must not call the base.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Activate specified device mode.
        /// </summary>
        /// <param name="deviceMode">Device mode to activate.</param>
        public void ActivateMode(DeviceMode deviceMode)
        {
            // This method is not virtual, so a call through this class always throws. A derived
            // host can change this only by re-implementing the interface member.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deactivate specified device mode.
        /// </summary>
        /// <param name="deviceMode">Device mode to activate.</param>
        public void DeactivateMode(DeviceMode deviceMode)
        {
            // This method is not virtual, so it always throws when called through this class, just
            // like ActivateMode.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Set the desired tacking frequency.
        /// </summary>
        /// <param name="frameRate">The tracking frequency</param>
        public virtual void SetFrameRate(int frameRate)
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
        }

        /// <summary>
        /// Gets the screen bounds.
        /// </summary>
        /// <param name="screenBounds">Rectangle in millimeters</param>
        /// <returns>
        ///   <c>true</c> if screen bounds was correctly parsed; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool TryGetScreenBounds(out Rectangle screenBounds);

        /// <summary>
        /// Gets the display size from E-H transform.
        /// Note that the Eye Tracking Subsystem is durrently assuming that the monitor might be rotated,
        /// but we shouldn't need to handle that.
        /// </summary>
        /// <param name="displaySize">The display's width and height.</param>
        /// <returns>
        ///   <c>true</c> if the display's width and height was correctly parsed; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool TryGetDisplaySize(out Size displaySize);

        /// <summary>
        /// Sets what the frame headers will have.
        /// </summary>
        /// <param name="trackedEyes"></param>
        public void SetTrackedEyes(TrackedEyes trackedEyes)
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
        }

        /// <summary>
        /// Disables eye tracking
        /// </summary>
        public virtual void DisableEyeTracking()
        {
            // we do not need to provide implementation of this method as it is added here only for backward compatibility.
        }

        /// <summary>
        /// Enables specified eye tracking stream.
        /// </summary>
        /// <param name="streamType"></param>
        public virtual void EnableStream(StreamTypeBits streamType)
        {
            // This method is virtual and throws unless a derived host overrides it, which mirrors
            // DisableStream. Callers must be ready for NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the URI of the device
        /// </summary>
        public System.Uri Uri { get; protected set; }
    }
}
