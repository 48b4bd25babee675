/*
 * Supplies do-nothing implementations of the Stream Engine wrapper interfaces, so the rest of the
 * adapter can run without a device. StreamEngineNullWrapper is the entry point and hands out the
 * partner, internal and experimental null wrappers through its properties. Every method that
 * returns a ResultCode reports Success, and subscriptions keep no callback, so no data is ever
 * delivered. Out parameters receive fixed empty values: false for support queries, zero vectors,
 * empty strings, an empty byte array, newly constructed objects, or null. Callers therefore see
 * successful calls with no data and must tolerate the null outputs.
 */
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
    public class StreamEngineNullWrapper : IStreamEngineWrapper
    {
        /// <summary>
        /// Each access builds a new partner wrapper, but the instances hold no state, so getting a
        /// different object on each access changes nothing for callers.
        /// </summary>
        public IStreamEnginePartnerWrapper Partner { get { return new StreamEngineNullPartnerWrapper(); } }
        /// <summary>
        /// Same per-access construction as Partner, here for the internal wrapper.
        /// </summary>
        public IStreamEngineInternalWrapper Internal { get { return new StreamEngineNullInternalWrapper(); } }
        /// <summary>
        /// Same per-access construction as Partner, here for the experimental wrapper.
        /// </summary>
        public IStreamEngineExperimentalWrapper Experimental { get { return new StreamEngineNullExperimentalWrapper(); } }

        /// <summary>
        /// Declared to satisfy the interface, but nothing in this class raises it, so handlers
        /// attached here never run.
        /// </summary>
        public event EventHandler ConnectionFailed;

        /// <summary>
        /// Reports the call as successful while answering false, so callers that check capabilities
        /// before use skip each optional feature instead of seeing an error.
        /// </summary>
        public ResultCode CapabilitySupported(SEC_CapabilityType capability, out bool supported)
        {
            supported = false;
            return ResultCode.Success;
        }
        /// <summary>
        /// With no callbacks registered there is nothing to dispatch, and WaitForCallbacks below
        /// likewise returns at once without blocking.
        /// </summary>
        public ResultCode ProcessCallbacks()
        {
            return ResultCode.Success;
        }
        public ResultCode Reconnect()
        {
            return ResultCode.Success;
        }
        public ResultCode UpdateTimeSync()
        {
            return ResultCode.Success;
        }
        /// <summary>
        /// Accepts the callback and discards it, so no GazeData is ever delivered; every Subscribe
        /// method in these classes behaves the same way.
        /// </summary>
        public ResultCode GazeDataSubscribe(Action<GazeData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode GazeDataUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode GetDeviceInfo(out DeviceInfo device_info)
        {
            // A newly constructed DeviceInfo with whatever its constructor sets, not data read
            // from hardware.
            device_info = new DeviceInfo();
            return ResultCode.Success;
        }
        public ResultCode GetDisplayArea(out DisplayArea displayArea)
        {
            // All three vectors are zero, so any size or direction derived from this area is zero
            // as well.
            displayArea = new DisplayArea(Vector3.Zero, Vector3.Zero, Vector3.Zero);
            return ResultCode.Success;
        }
        public ResultCode HeadPoseSubscribe(Action<HeadPoseData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode HeadPoseUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode DisplayAreaNotificationsSubscribe(Action<DisplayArea> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode DisplayAreaNotificationsUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode DisplayIdSubscribe(Action<DisplayId> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode DisplayIdUnsubscribe()
        {
            return ResultCode.Success;
        }
        /// <summary>
        /// Like CapabilitySupported, this returns Success with false, so every stream appears
        /// unavailable.
        /// </summary>
        public ResultCode StreamSupported(SEC_StreamType stream, out bool supported)
        {
            supported = false;
            return ResultCode.Success;
        }
        public ResultCode UserPresenceSubscribe(Action<UserPresenceData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode UserPresenceUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode WaitForCallbacks()
        {
            return ResultCode.Success;
        }
        /// <summary>
        /// The given area is not stored, so a later GetDisplayArea still returns the zero area.
        /// </summary>
        public ResultCode SetDisplayArea(DisplayArea displayArea)
        {
            return ResultCode.Success;
        }
        public ResultCode GetDisplayId(out DisplayId displayId)
        {
            // Four empty strings, and because SetDisplayId below keeps nothing, this value never
            // changes.
            displayId = new DisplayId("", "", "", "");
            return ResultCode.Success;
        }
        public ResultCode SetDisplayId(DisplayId displayId)
        {
            return ResultCode.Success;
        }
        public ResultCode GetMountingGeometry(out EyetrackerMountingGeometry geometry)
        {
            // Every numeric field is zero and both vectors are Vector3.Zero.
            geometry = new EyetrackerMountingGeometry(0, 0, 0, Vector3.Zero, Vector3.Zero);
            return ResultCode.Success;
        }
        /// <summary>
        /// The calibration calls succeed without collecting or computing anything, so a full start,
        /// collect, compute-and-apply, stop sequence completes and changes no state.
        /// </summary>
        public ResultCode CalibrationCollectData(Vector2 point2D)
        {
            return ResultCode.Success;
        }
        public ResultCode CalibrationStart(TrackedEyes.TrackedEyes eyes)
        {
            return ResultCode.Success;
        }
        public ResultCode CalibrationStop()
        {
            return ResultCode.Success;
        }
        public ResultCode CalibrationClear()
        {
            return ResultCode.Success;
        }
        public ResultCode CalibrationComputeAndApply()
        {
            return ResultCode.Success;
        }
        public ResultCode CalibrationRetrieve(out byte[] calibration)
        {
            // An empty array, not null, so reading Length gives 0, and CalibrationApply accepts
            // such data back without examining it.
            calibration = new byte[0];
            return ResultCode.Success;
        }
        public ResultCode CalibrationApply(byte[] calibration)
        {
            return ResultCode.Success;
        }
        public ResultCode CalibrationDiscardData(Vector2 point2D)
        {
            return ResultCode.Success;
        }
        public ResultCode CalibrationGetStimulusPoints(out ICalibrationStimulusPoints stimulusPoints)
        {
            // Unlike CalibrationRetrieve, this out value is null despite the Success code, so
            // callers must null-check it before reading points.
            stimulusPoints = null;
            return ResultCode.Success;
        }
        public ResultCode CalibrationParse(byte[] calibration, out ICalibrationPoints calibrationPointsResult)
        {
            // Also null on Success, and the passed calibration bytes are not examined.
            calibrationPointsResult = null;
            return ResultCode.Success;
        }
        public ResultCode UserPositionGuideSubscribe(Action<UserPositionGuideData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode UserPositionGuideUnsubscribe()
        {
            return ResultCode.Success;
        }

        /// <summary>
        /// Holds no native resources, so there is nothing to release and repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Experimental counterpart whose low-frequency head rotation subscription is accepted but
    /// never delivers data.
    /// </summary>
    public class StreamEngineNullExperimentalWrapper : IStreamEngineExperimentalWrapper
    {
        public ResultCode LowFreqHeadRotationSubscribe(Action<LowFreqHeadRotationData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode LowFreqHeadRotationUnsubscribe()
        {
            return ResultCode.Success;
        }
    }

    /// <summary>
    /// Partner-level null wrapper: support queries return false with Success, and pause and resume
    /// change no state.
    /// </summary>
    public class StreamEngineNullPartnerWrapper : IStreamEnginePartnerWrapper
    {
        public ResultCode InternalCapabilitySupported(SEC_InternalCapabilityType capability, out bool supported)
        {
            supported = false;
            return ResultCode.Success;
        }
        public ResultCode InternalStreamSupported(SEC_InternalStreamType stream, out bool supported)
        {
            supported = false;
            return ResultCode.Success;
        }
        public ResultCode LowFreqHeadPositionSubscribe(Action<LowFreqHeadPositionData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode LowFreqHeadPositionUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode PauseDevice()
        {
            return ResultCode.Success;
        }
        public ResultCode PresenceSubscribe(Action<PresenceData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode PresenceUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode ResumeDevice()
        {
            return ResultCode.Success;
        }
        public ResultCode SecondaryCameraImageSubscribe(Action<CameraData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode SecondaryCameraImageUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode FacialLandmark3dSubscribe(Action<FacialLandmarks3dData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode FacialLandmark3dUnsubscribe()
        {
            return ResultCode.Success;
        }
    }

    /// <summary>
    /// Internal-level null wrapper covering ambient light, face ID, multi-face, remote camera and
    /// custom stream calls.
    /// </summary>
    public class StreamEngineNullInternalWrapper : IStreamEngineInternalWrapper
    {
        public ResultCode AmbientLightLevelSubscribe(Action<AmbientLightLevelData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode AmbientLightLevelUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode FaceIdEnroll(FaceIdParameters parameters, out FaceIdEnrollResult result)
        {
            // Reports FaceIdEnrollResult.Success, which ErrorCodeExtensions maps to
            // ResultCode.Success, so a caller checking either value sees a completed enrollment
            // even though no face was captured.
            result = FaceIdEnrollResult.Success;
            return ResultCode.Success;
        }
        public ResultCode FaceIdClear(FaceIdParameters parameters)
        {
            return ResultCode.Success;
        }
        public ResultCode FaceIdStateSubscribe(Action<FaceIdStateData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode FaceIdStateUnsubscribe()
        {
            return ResultCode.Success;
        }
        public ResultCode GetFaceIdState(out FaceIdStateData state)
        {
            // A newly constructed FaceIdStateData with whatever its constructor sets.
            state = new FaceIdStateData();
            return ResultCode.Success;
        }

        public ResultCode MultiFaceSubscribe(Action<MultiFaceData> callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }
        public ResultCode MultiFaceUnsubscribe()
        {
            return ResultCode.Success;
        }

        public ResultCode SetFaceIdParameters(FaceIdParameters parameters)
        {
            return ResultCode.Success;
        }

        public ResultCode SelectRemoteCamera(string devicePath)
        {
            return ResultCode.Success;
        }

        public ResultCode RemoteCamerasChangedSubscribe(Action callback, IntPtr userData = default(IntPtr))
        {
            return ResultCode.Success;
        }

        public ResultCode RemoteCamerasChangedUnsubscribe()
        {
            return ResultCode.Success;
        }

        public ResultCode EnumerateRemoteCameras(out IEnumerable<ICamera> remoteCameras)
        {
            // Null rather than an empty sequence, so enumerating the result without a null check
            // throws NullReferenceException.
            remoteCameras = null;
            return ResultCode.Success;
        }

        /// <summary>
        /// The stream id is ignored, so subscribing or unsubscribing any id, including one never
        /// subscribed, succeeds.
        /// </summary>
        public ResultCode CustomStreamSubscribe(uint customStreamId, Action<byte[]> callback)
        {
            return ResultCode.Success;
        }

        public ResultCode CustomStreamUnsubscribe(uint customStreamId)
        {
            return ResultCode.Success;
        }
    }
}
