/*
 * Gives a device object with no hardware behind it. Every getter that returns a ResultCode reports
 * NotAvailable, and its out parameter is filled with a zeroed or empty value. Boolean commands
 * return false. Lifecycle and pause or resume calls do nothing. Each stream property is a
 * NullStream, and capabilities come from NullDeviceCapabilities, which reports every flag as
 * false. Handlers, streams and capabilities are created once per instance. AllCapabilities,
 * CustomStream and Timestamp produce a fresh value on each read or call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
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
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    /// <summary>
    /// Using a null-object pattern simplifies/disentangles consumers as they don't
    /// need to behave differently when the object is unavailable. It also results
    /// in a cleaner consumer side code with less if's and ?-checks.
    /// </summary>
    internal sealed class NullDevice : IInternalDevice
    {
        /// <summary>
        /// Created once with the instance, so repeated reads return the same object. Every query on
        /// it answers false.
        /// </summary>
        public IDeviceCapabilities Capabilities { get; } = new NullDeviceCapabilities();

        /// <summary>
        /// Reads as null rather than as an empty Uri. Callers that dereference it need their own
        /// null check.
        /// </summary>
        public Uri Uri => null;

        public string IntegrationType => string.Empty;

        /// <summary>
        /// Not a fixed value. Each read takes the current monotonic time, so two reads can differ.
        /// </summary>
        public MonotonicTimestamp Timestamp => MonotonicTimestamp.Now();

        /// <summary>
        /// The out value is only a default-constructed placeholder. Callers should branch on the
        /// NotAvailable code, not on the contents of deviceInfo. The other getters below follow the
        /// same rule.
        /// </summary>
        public ResultCode GetDeviceInfo(out DeviceInfo deviceInfo)
        {
            deviceInfo = new DeviceInfo();
            return ResultCode.NotAvailable;
        }

        public ResultCode GetDisplayArea(out DisplayArea displayArea)
        {
            // All three corners are the zero vector, so the area has no extent.
            displayArea = new DisplayArea(Vector3.Zero, Vector3.Zero, Vector3.Zero);
            return ResultCode.NotAvailable;
        }

        public ResultCode GetDisplayId(out DisplayId displayId)
        {
            displayId = Domain.Streams.Device.DisplayId.DisplayId.Parse(string.Empty);
            return ResultCode.NotAvailable;
        }

        public ResultCode GetMountingGeometry(out EyetrackerMountingGeometry geometry)
        {
            geometry = new EyetrackerMountingGeometry(0, 0d, 0d, Vector3.Zero, Vector3.Zero);
            return ResultCode.NotAvailable;
        }

        /// <summary>
        /// The out result says EnrolledFace even though the call returns false. The boolean, not
        /// the result, tells whether anything happened.
        /// </summary>
        public bool Enroll(FaceIdParameters parameters, out FaceIdEnrollResult result)
        {
            result = FaceIdEnrollResult.EnrolledFace;
            return false;
        }

        public bool EnrollClear(FaceIdParameters parameters)
        {
            return false;
        }

        public bool SetParameters(FaceIdParameters parameters)
        {
            return false;
        }

        public bool GetState(out FaceIdStateData state)
        {
            // Status is NotPresent, and the method returns false, so no face state is reported.
            state = new FaceIdStateData { Status = FaceIdStatus.NotPresent };
            return false;
        }

        public ResultCode SetDisplayArea(DisplayArea displayArea)
        {
            return ResultCode.NotAvailable;
        }

        public ResultCode SetDisplayId(DisplayId displayId)
        {
            return ResultCode.NotAvailable;
        }

        /// <summary>
        /// This property has no initializer and no setter, so it always reads as null, unlike the
        /// handler and stream properties below.
        /// </summary>
        public IConfigurableCalibration Calibration { get; }

        public bool SelectCamera(string devicePath)
        {
            return false;
        }

        public Task<IEnumerable<ICamera>> EnumerateCameras()
        {
            // Returns an already completed task, so awaiting it finishes at once with an empty
            // sequence.
            return Task.FromResult<IEnumerable<ICamera>>(Enumerable.Empty<ICamera>());
        }

        /// <summary>
        /// customStreamId is ignored. Each call creates a new NullStream, even for the same id.
        /// </summary>
        public IAvailabilityStream<byte[]> CustomStream(uint customStreamId)
        {
            return new NullStream<byte[]>();
        }

        /// <summary>
        /// Dispose, Start and Stop have no effect, so they can be called in any order and any
        /// number of times.
        /// </summary>
        public void Dispose()
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void PauseDevice() { }

        public void ResumeDevice() { }

        /// <summary>
        /// A new empty list is built on every read, so one caller changing its copy does not affect
        /// another.
        /// </summary>
        public IEnumerable<DeviceCapability> AllCapabilities => new List<DeviceCapability>();

        /// <summary>
        /// Each handler is a null implementation created once with this instance, so callers get
        /// the same handler every time.
        /// </summary>
        public IFaceIdEnrollmentHandler FaceIdEnrollmentHandler { get; } = new NullFaceIdEnrollmentHandler();

        public ICameraSelectionHandler CameraSelectionHandler { get; } = new NullCameraSelectionHandler();

        public IPauseResumeDeviceHandler PauseResumeDeviceHandler { get; } = new NullPauseResumeDeviceHandler();

        /// <summary>
        /// Every stream property holds its own NullStream, created once. Subscribers see a stream
        /// of the right element type with nothing behind it.
        /// </summary>
        public IAvailabilityStream<AmbientLightLevelData> AmbientLightLevel { get; } = new NullStream<AmbientLightLevelData>();

        public IAvailabilityStream<GazeData> Gaze { get; } = new NullStream<GazeData>();

        public IAvailabilityStream<PresenceData> Presence { get; } = new NullStream<PresenceData>();

        public IAvailabilityStream<UserPresenceData> UserPresence { get; } = new NullStream<UserPresenceData>();

        public IReadinessStream<FaceIdStateData> FaceIdState { get; } = new NullStream<FaceIdStateData>();

        public IAvailabilityStream<HeadPoseData> HeadPose { get; } = new NullStream<HeadPoseData>();

        public IAvailabilityStream<LowFreqHeadRotationData> LowFreqHeadRotation { get; } = new NullStream<LowFreqHeadRotationData>();

        public IAvailabilityStream<LowFreqHeadPositionData> LowFreqHeadPosition { get; } = new NullStream<LowFreqHeadPositionData>();

        public IAvailabilityStream<MultiFaceData> MultiFace { get; } = new NullStream<MultiFaceData>();

        public IAvailabilityStream<UserPositionGuideData> UserPositionGuide { get; } = new NullStream<UserPositionGuideData>();

        public IAvailabilityStream<CameraData> SecondaryCameraImage { get; } = new NullStream<CameraData>();

        public IAvailabilityStream<DisplayArea> DisplayArea { get; } = new NullStream<DisplayArea>();

        public IAvailabilityStream<DisplayId> DisplayId { get; } = new NullStream<DisplayId>();

        public IAvailabilityStream<FacialLandmarks3dData> FacialLandmarks3d { get; } = new NullStream<FacialLandmarks3dData>();

        public IAvailabilityStream<CameraSetChangedData> CameraSetChanged { get; } = new NullStream<CameraSetChangedData>();
    }


    /// <summary>
    /// Public and stateless. It is used by NullDevice and gives false for every capability flag.
    /// </summary>
    public class NullDeviceCapabilities: IDeviceCapabilities
    {
        public bool HasAmbientLightLevel => false;

        public bool HasGaze => false;

        public bool HasPresence => false;

        public bool HasUserPresence => false;

        public bool HasFaceId => false;

        public bool HasHeadPose => false;

        public bool HasLowFreqHeadRotation => false;

        public bool HasLowFreqHeadPosition => false;

        public bool HasMultiFace => false;

        public bool HasUserPositionGuide => false;

        public bool HasEyeballCenter => false;

        public bool HasSecondaryCameraImage => false;

        public bool HasFacialLandmarks3d => false;

        public bool HasRemoteCamerasChanged => false;

        /// <summary>
        /// Returns false for any value, including ones DeviceCapabilities would log as unsupported.
        /// Nothing is logged here.
        /// </summary>
        public bool HasCapability(DeviceCapability deviceCapability)
        {
            return false;
        }
    }
}
