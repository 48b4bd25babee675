using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup;
using Tobii.Experience.Streaming.DeviceAdapter.TrackedEyes;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    /// <summary>
    /// One opened device of the stream library: its public calls, with the partner, internal and
    /// experimental calls grouped apart. ConnectionFailed is raised when the device connection is lost.
    /// </summary>
    public interface IStreamEngineWrapper : IDisposable
    {
        IStreamEnginePartnerWrapper Partner { get; }
        IStreamEngineInternalWrapper Internal { get; }
        IStreamEngineExperimentalWrapper Experimental { get; }
        event EventHandler ConnectionFailed;
        ResultCode CapabilitySupported(SEC_CapabilityType capability, out bool supported);
        ResultCode ProcessCallbacks();
        ResultCode Reconnect();
        ResultCode UpdateTimeSync();
        ResultCode GazeDataSubscribe(Action<GazeData> callback, IntPtr userData = default(IntPtr));
        ResultCode GazeDataUnsubscribe();
        ResultCode GetDeviceInfo(out DeviceInfo device_info);
        ResultCode GetDisplayArea(out DisplayArea displayArea);
        ResultCode HeadPoseSubscribe(Action<HeadPoseData> callback, IntPtr userData = default(IntPtr));
        ResultCode HeadPoseUnsubscribe();
        ResultCode DisplayAreaNotificationsSubscribe(Action<DisplayArea> callback, IntPtr userData = default(IntPtr));
        ResultCode DisplayAreaNotificationsUnsubscribe();
        ResultCode DisplayIdSubscribe(Action<DisplayId> callback, IntPtr userData = default(IntPtr));
        ResultCode DisplayIdUnsubscribe();
        ResultCode StreamSupported(SEC_StreamType stream, out bool supported);
        ResultCode UserPresenceSubscribe(Action<UserPresenceData> callback, IntPtr userData = default(IntPtr));
        ResultCode UserPresenceUnsubscribe();
        ResultCode WaitForCallbacks();
        ResultCode SetDisplayArea(DisplayArea displayArea);
        ResultCode GetDisplayId(out DisplayId displayId);
        ResultCode SetDisplayId(DisplayId displayId);
        ResultCode GetMountingGeometry(out EyetrackerMountingGeometry geometry);
        ResultCode CalibrationCollectData(Vector2 point2D);
        ResultCode CalibrationStart(TrackedEyes.TrackedEyes eyes);
        ResultCode CalibrationStop();
        ResultCode CalibrationClear();
        ResultCode CalibrationComputeAndApply();
        ResultCode CalibrationRetrieve(out byte[] calibration);
        ResultCode CalibrationApply(byte[] calibration);
        ResultCode CalibrationDiscardData(Vector2 point2D);
        ResultCode CalibrationGetStimulusPoints(out ICalibrationStimulusPoints stimulusPoints);
        ResultCode CalibrationParse(byte[] calibration, out ICalibrationPoints calibrationPointsResult);
        ResultCode UserPositionGuideSubscribe(Action<UserPositionGuideData> callback, IntPtr userData = default(IntPtr));
        ResultCode UserPositionGuideUnsubscribe();
    }

    /// <summary>
    /// The device's partner-level calls (granted by a partner licence).
    /// </summary>
    public interface IStreamEnginePartnerWrapper
    {
        ResultCode InternalCapabilitySupported(SEC_InternalCapabilityType capability, out bool supported);
        ResultCode InternalStreamSupported(SEC_InternalStreamType stream, out bool supported);
        ResultCode LowFreqHeadPositionSubscribe(Action<LowFreqHeadPositionData> callback, IntPtr userData = default(IntPtr));
        ResultCode LowFreqHeadPositionUnsubscribe();
        ResultCode PauseDevice();
        ResultCode PresenceSubscribe(Action<PresenceData> callback, IntPtr userData = default(IntPtr));
        ResultCode PresenceUnsubscribe();
        ResultCode ResumeDevice();
        ResultCode SecondaryCameraImageSubscribe(Action<CameraData> callback, IntPtr userData = default(IntPtr));
        ResultCode SecondaryCameraImageUnsubscribe();
        ResultCode FacialLandmark3dSubscribe(Action<FacialLandmarks3dData> callback, IntPtr userData = default(IntPtr));
        ResultCode FacialLandmark3dUnsubscribe();
    }

    /// <summary>
    /// The device's internal-level calls (granted by an internal licence).
    /// </summary>
    public interface IStreamEngineInternalWrapper
    {
        ResultCode AmbientLightLevelSubscribe(Action<AmbientLightLevelData> callback, IntPtr userData = default(IntPtr));
        ResultCode AmbientLightLevelUnsubscribe();
        ResultCode FaceIdEnroll(FaceIdParameters parameters, out FaceIdEnrollResult result);
        ResultCode FaceIdClear(FaceIdParameters parameters);
        ResultCode FaceIdStateSubscribe(Action<FaceIdStateData> callback, IntPtr userData = default(IntPtr));
        ResultCode FaceIdStateUnsubscribe();
        ResultCode GetFaceIdState(out FaceIdStateData state);
        ResultCode MultiFaceSubscribe(Action<MultiFaceData> callback, IntPtr userData = default(IntPtr));
        ResultCode MultiFaceUnsubscribe();
        ResultCode SetFaceIdParameters(FaceIdParameters parameters);
        ResultCode SelectRemoteCamera(string devicePath);
        ResultCode RemoteCamerasChangedSubscribe(Action callback, IntPtr userData = default(IntPtr));
        ResultCode RemoteCamerasChangedUnsubscribe();
        ResultCode EnumerateRemoteCameras(out IEnumerable<ICamera> remoteCameras);
        ResultCode CustomStreamSubscribe(uint customStreamId, Action<byte[]> callback);
        ResultCode CustomStreamUnsubscribe(uint customStreamId);
    }

    /// <summary>
    /// The device's experimental calls.
    /// </summary>
    public interface IStreamEngineExperimentalWrapper
    {
        ResultCode LowFreqHeadRotationSubscribe(Action<LowFreqHeadRotationData> callback, IntPtr userData = default(IntPtr));
        ResultCode LowFreqHeadRotationUnsubscribe();
    }
}
