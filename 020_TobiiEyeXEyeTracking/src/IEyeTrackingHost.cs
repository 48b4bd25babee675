/*
 * Contract for a disposable host that republishes gaze, head pose and raw presence data, along
 * with state, tracker info, capability, configuration and tracking-space changes, as events. Start
 * comes with or without an explicit tracker component and engine factory, and Restart switches to
 * another component. The other calls set streams, modes, frame rate and tracked eyes.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Collections.Generic;

    using Config;

    using Common.Events;
    using Tobii.Tech.NETCommon.Mathematics;

    using EyeX.EyeTracking.StateComponents;

    public interface IEyeTrackingHost : IDisposable
    {
        event EventHandler<EyeDataEventArgs> EyeData;

        event EventHandler<HeadDataEventArgs> HeadPoseData;

        event EventHandler<RawPresenceDataEventArgs> RawPresenceData;

        event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged;

        event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;

        event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;

        event EventHandler<GenericEventArgs<ConfigurationStatus>> ConfigurationStatusChanged;

        event Action TrackingSpaceChanged;

        event EventHandler<TrackerErrorEventArgs> TrackerError;

        bool Configuring { get; set; }

        ConfigurationStatus ConfigurationStatus { get; }

        EyeTrackingHostState State { get; }

        EyeTrackerInfo EyeTrackerInfo { get; }

        IEnumerable<Capability> Capabilities { get; }

        void Start();

        void Start(ITrackerComponent trackerComponent, IEyeTrackingEngineFactory eyeTrackingEngineFactory);

        void Stop();

        void Restart(ITrackerComponent trackerComponent);

        bool IsRunning();

        void EnableEyeTracking();

        void DisableEyeTracking();

        void EnableStream(StreamTypeBits streamType);

        void DisableStream(StreamTypeBits streamType);

        void ActivateMode(DeviceMode deviceMode);

        void DeactivateMode(DeviceMode deviceMode);

        void SetFrameRate(int frameRate);

        void SetTrackedEyes(TrackedEyes trackedEyes);

        Uri Uri { get; }

        /// <summary>
        /// Both Try methods report through their bool whether the out value was filled.
        /// </summary>
        bool TryGetScreenBounds(out Rectangle screenBounds);

        bool TryGetDisplaySize(out Size displaySize);
    }
}
