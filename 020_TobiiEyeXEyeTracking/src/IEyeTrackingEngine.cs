/*
 * Contract for an engine that drives one tracker component. It is started or restarted with an
 * ITrackerComponent, switched on, off or suspended, tuned by stream bits, modes, frame rate and
 * tracked eyes, and run or aborted. Data reaches callers through the three handlers given to
 * ConnectStreams, while state, capability and error changes come as events.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Collections.Generic;

    using Config;

    using EyeX.EyeTracking.StateComponents;

    using Tobii.StreamEngine;

    public interface IEyeTrackingEngine
    {
        bool IsConfiguring { get; set; }

        IEnumerable<Capability> Capabilities { get; }

        event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;
        
        EngineState CurrentEngineState { get; }

        event EventHandler StateChanged;

        event EventHandler<TrackerErrorEventArgs> TrackerError;

        void StartEngine(ITrackerComponent trackerComponent);

        void RestartEngine(ITrackerComponent trackerComponent);

        void EnableEyeTracking();

        void DisableEyeTracking();

        void SuspendEyeTracking();

        /// <summary>
        /// StreamTypeBits is a flags enum, so one value can name several streams.
        /// </summary>
        void EnableStream(StreamTypeBits streamType);

        void DisableStream(StreamTypeBits streamType);

        void ActivateMode(DeviceMode deviceMode);

        void DeactivateMode(DeviceMode deviceMode);

        void SetFrameRate(int frameRate);

        void SetTrackedEyes(TrackedEyes trackedEyes);

        void Run();

        void Abort();

        void Dispose();

        void ConnectStreams(EventHandler<EyeDataEventArgs> engineGazeData, EventHandler<RawPresenceDataEventArgs> engineRawPresenceData, EventHandler<HeadDataEventArgs> engineHeadPoseData);
    }
}
