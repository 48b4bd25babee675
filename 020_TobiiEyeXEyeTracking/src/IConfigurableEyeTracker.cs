/*
 * Wraps one Stream Engine IEyeTracker behind calls that report an EyeXInternalErrorCode, in which
 * NoError is zero. Gaze, presence and head pose each have a Start and a Stop call beside their own
 * data event, and notifications and display ids arrive through further events. Capability flags,
 * integration type and Uri describe the device. The Get methods read its display area, display id,
 * mounting geometry and supported StreamTypeId values.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Collections.Generic;

    using Config;

    using Tobii.Tech.NETCommon.Mathematics;

    using Experience.Streaming.Domain.Streams.Device.DisplayId;

    using Tobii.StreamEngine;
    using Tobii.StreamEngine.Net;

    public interface IConfigurableEyeTracker : IDisposable
    {
        IEyeTracker EyeTracker { get; }

        event EventHandler<GazeEventArgs> GazeData;

        event EventHandler<RawPresenceData> PresenceData;

        event EventHandler<NotificationEventArgs> NotificationData;

        event EventHandler<string> DisplayIdData;

        event EventHandler<HeadPoseEventArgs> HeadPoseData;

        bool IsXConfigWritable { get; }

        bool IsPowerSaveCapabilityAvailable { get; }

        bool IsWakeOnGazeCapabilityAvailable { get; }

        bool IsEyeballCenterCapabilityAvailable { get; }

        EyeTrackerIntegrationType IntegrationType { get; }

        string SubplatformType { get; }

        Uri Uri { get; }
        
        EyeXInternalErrorCode Connect();

        EyeXInternalErrorCode Reconnect();

        EyeXInternalErrorCode Pause();

        EyeXInternalErrorCode Resume();

        EyeXInternalErrorCode StartGazeTracking();

        EyeXInternalErrorCode StartPresenceTracking();

        EyeXInternalErrorCode StopPresenceTracking();

        EyeXInternalErrorCode StopGazeTracking();

        EyeXInternalErrorCode StartHeadPoseTracking();

        EyeXInternalErrorCode StopHeadPoseTracking();

        EyeXInternalErrorCode SetCalibration(UserCalibrationData userCalibration);

        EyeXInternalErrorCode SetTrackedEyes(TrackedEyes trackedEyes);

        EyeXInternalErrorCode SetDisplayArea(Parallelogram3 displayArea);

        string GetPlatformType();

        void RunEventLoop();

        void BreakEventLoop();

        void ActivateWakeOnGaze();

        void DeactivateWakeOnGaze();

        void SetDisplayId(string displayId);

        /// <summary>
        /// Takes a float, while IEyeTrackingEngine.SetFrameRate takes an int.
        /// </summary>
        EyeXInternalErrorCode SetFramerate(float framerate);

        Parallelogram3 GetDisplayArea();

        DisplayId GetDisplayId();

        EyetrackerMountingGeometry GetMountingGeometry();

        /// <summary>
        /// A read-only list of plain StreamTypeId values, not StreamTypeBits flags.
        /// </summary>
        IReadOnlyList<StreamTypeId> GetSupportedStreamTypes();
    }
}
