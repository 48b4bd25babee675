/*
 * Works out once, at construction, which optional streams and features the connected eye tracker
 * offers, and answers capability queries from those cached results. The constructor stores the
 * engine wrapper and then runs one probe per capability into the read-only flags. When
 * extendedCapabilitiesCheck is true, it then calls Unsubscribe for every flag that came out true.
 * HasCapability maps DeviceCapability values onto the cached flags. Calibration2D is the
 * exception: it is asked of the wrapper on each call. Any other value returns false.
 */
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal partial class DeviceCapabilities: IDeviceCapabilities
    {
        /// <summary>
        /// Every probe and unsubscribe call goes through this wrapper. It is set before any probe
        /// runs and is never replaced.
        /// </summary>
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        /// <summary>
        /// Result codes that IsUnavailableResultCode treats as the capability simply being absent,
        /// as opposed to some other outcome of a call.
        /// </summary>
        private readonly ResultCode[] _unavailableResultCodes = {
            ResultCode.NotSupported,
            ResultCode.InsufficientLicense
        };

        /// <summary>
        /// Each Has* flag is written only in the constructor, so it describes the device as it was
        /// when this object was built and is never re-queried.
        /// </summary>
        public bool HasAmbientLightLevel { get; }

        public bool HasGaze { get; }

        public bool HasPresence { get; }

        public bool HasUserPresence { get; }

        public bool HasFaceId { get; }

        public bool HasHeadPose { get; }

        public bool HasLowFreqHeadRotation { get; }

        public bool HasLowFreqHeadPosition { get; }
        
        public bool HasMultiFace { get; }

        public bool HasUserPositionGuide { get; }

        public bool HasEyeballCenter { get; }

        public bool HasSecondaryCameraImage { get; }

        public bool HasFacialLandmarks3d { get; }

        public bool HasRemoteCamerasChanged { get; }

        /// <summary>
        /// extendedCapabilitiesCheck is passed only to the probes that accept it. The four probes
        /// without it (user presence, head pose, user position guide, eyeball centre) run the same
        /// way either way.
        /// </summary>
        public DeviceCapabilities(IStreamEngineWrapper streamEngineWrapper, bool extendedCapabilitiesCheck)
        {
            // This must come first, because the probe methods below read _streamEngineWrapper.
            _streamEngineWrapper = streamEngineWrapper;
            HasAmbientLightLevel = AmbientLightLevelAvailable(extendedCapabilitiesCheck);
            HasGaze = GazeAvailable(extendedCapabilitiesCheck);
            HasPresence = PresenceAvailable(extendedCapabilitiesCheck);
            HasUserPresence = UserPresenceAvailable();
            HasFaceId = FaceIdAvailable(extendedCapabilitiesCheck);
            HasHeadPose = HeadPoseAvailable();
            HasLowFreqHeadRotation = LowFreqHeadRotationAvailable(extendedCapabilitiesCheck);
            HasLowFreqHeadPosition = LowFreqHeadPositionAvailable(extendedCapabilitiesCheck);
            HasMultiFace = MultiFaceAvailable(extendedCapabilitiesCheck);
            HasUserPositionGuide = UserPositionGuideAvailable();
            HasEyeballCenter = EyeballCenterAvailable();
            HasSecondaryCameraImage = SecondaryCameraImageAvailable(extendedCapabilitiesCheck);
            HasFacialLandmarks3d = FacialLandmarks3dAvailable(extendedCapabilitiesCheck);
            HasRemoteCamerasChanged = RemoteCamerasAvailable(extendedCapabilitiesCheck);

            // Runs only after every flag is set, because Unsubscribe decides what to release by
            // reading those flags. With the check off, no unsubscribe call is made at all.
            if (extendedCapabilitiesCheck)
            {
                Unsubscribe();
            }
        }

        /// <summary>
        /// Makes one unsubscribe call for each capability whose flag is true, through the wrapper's
        /// matching Partner, Internal or Experimental section, or the wrapper itself for gaze. User
        /// presence, head pose, user position guide and eyeball centre have no entry here, so they
        /// are never unsubscribed.
        /// </summary>
        private void Unsubscribe()
        {
            if (HasSecondaryCameraImage)
            {
                _streamEngineWrapper.Partner.SecondaryCameraImageUnsubscribe();
            }
            if (HasAmbientLightLevel)
            {
                _streamEngineWrapper.Internal.AmbientLightLevelUnsubscribe();
            }
            if (HasGaze)
            {
                _streamEngineWrapper.GazeDataUnsubscribe();
            }
            if (HasPresence)
            {
                _streamEngineWrapper.Partner.PresenceUnsubscribe();
            }
            if (HasFaceId)
            {
                _streamEngineWrapper.Internal.FaceIdStateUnsubscribe();
            }
            if (HasLowFreqHeadRotation)
            {
                _streamEngineWrapper.Experimental.LowFreqHeadRotationUnsubscribe();
            }
            if (HasLowFreqHeadPosition)
            {
                _streamEngineWrapper.Partner.LowFreqHeadPositionUnsubscribe();
            }
            if (HasMultiFace)
            {
                _streamEngineWrapper.Internal.MultiFaceUnsubscribe();
            }
            if (HasFacialLandmarks3d)
            {
                _streamEngineWrapper.Partner.FacialLandmark3dUnsubscribe();
            }
            if (HasRemoteCamerasChanged)
            {
                _streamEngineWrapper.Internal.RemoteCamerasChangedUnsubscribe();
            }
        }

        /// <summary>
        /// Uses LINQ Contains over the two-element array. For example,
        /// ResultCode.InsufficientLicense gives true, and ResultCode.Success gives false.
        /// </summary>
        private bool IsUnavailableResultCode(ResultCode resultCode) => _unavailableResultCodes.Contains(resultCode);

        /// <summary>
        /// The &amp;&amp; short-circuits, so the out flag is only trusted when the call returns
        /// Success. Any other result code makes the capability false, whatever the out value holds.
        /// The head pose and user position guide probes below follow the same pattern.
        /// </summary>
        private bool UserPresenceAvailable()
        {
            return _streamEngineWrapper.StreamSupported(SEC_StreamType.UserPresence, out var userPresenceAvailable) == ResultCode.Success && userPresenceAvailable;
        }

        private bool HeadPoseAvailable()
        {
            return _streamEngineWrapper.StreamSupported(SEC_StreamType.HeadPose, out var headPoseAvailable) == ResultCode.Success && headPoseAvailable;
        }

        private bool UserPositionGuideAvailable()
        {
            return _streamEngineWrapper.StreamSupported(SEC_StreamType.UserPositionGuide, out var userPositionGuideAvailable) == ResultCode.Success && userPositionGuideAvailable;
        }

        /// <summary>
        /// Unlike the stream probes, this asks the Partner section for an internal capability. A
        /// failed call still reads as not available.
        /// </summary>
        private bool EyeballCenterAvailable()
        {
            return _streamEngineWrapper.Partner.InternalCapabilitySupported(SEC_InternalCapabilityType.EyeballCenter, out var eyeballCenterAvailable) == ResultCode.Success && eyeballCenterAvailable;
        }

        /// <summary>
        /// Fourteen values return their cached flag directly. Only Calibration2D reaches the
        /// wrapper at call time. Every other value returns false. For example,
        /// HasCapability(DeviceCapability.GazeData) returns whatever GazeAvailable produced in the
        /// constructor.
        /// </summary>
        public bool HasCapability(DeviceCapability deviceCapability)
        {
            switch (deviceCapability)
            {
                case DeviceCapability.EyeballCenter:
                    return HasEyeballCenter;
                case DeviceCapability.FaceId:
                    return HasFaceId;
                case DeviceCapability.Presence:
                    return HasPresence;
                case DeviceCapability.AmbientLightLevel:
                    return HasAmbientLightLevel;
                case DeviceCapability.UserPresence:
                    return HasUserPresence;
                case DeviceCapability.HeadPose:
                    return HasHeadPose;
                case DeviceCapability.GazeData:
                    return HasGaze;
                case DeviceCapability.UserPositionGuide:
                    return HasUserPositionGuide;
                case DeviceCapability.LowFreqHeadRotationStream:
                    return HasLowFreqHeadRotation;
                case DeviceCapability.LowFreqHeadPositionStream:
                    return HasLowFreqHeadPosition;
                case DeviceCapability.MultiFaceStream:
                    return HasMultiFace;
                case DeviceCapability.SecondaryCameraImageStream:
                    return HasSecondaryCameraImage;
                case DeviceCapability.FacialLandmarks3dStream:
                    return HasFacialLandmarks3d;
                case DeviceCapability.RemoteCamerasChangedStream:
                    return HasRemoteCamerasChanged;
                // Calibration (what the calibration subscription asks for) is the device's own answer.
                case DeviceCapability.Calibration2D:
                    // Not cached, so each call costs a wrapper query and can give a different
                    // answer over the object's lifetime. A non-Success code gives false.
                    return _streamEngineWrapper.CapabilitySupported(SEC_CapabilityType.Calibration2D, out var calibration2D) == ResultCode.Success && calibration2D;
                case DeviceCapability.DisplayAreaWritable:
                case DeviceCapability.Calibration3D:
                case DeviceCapability.PersistentStorage:
                case DeviceCapability.CalibrationPerEye:
                case DeviceCapability.CompoundStreamWearable3DGazeCombined:
                case DeviceCapability.FaceType:
                case DeviceCapability.CompoundStreamUserPositionGuideXY:
                case DeviceCapability.CompoundStreamUserPositionGuideZ:
                case DeviceCapability.CompoundStreamWearableLimitedImage:
                case DeviceCapability.CompoundStreamWearablePupilDiameter:
                case DeviceCapability.CompoundStreamWearablePupilPosition:
                case DeviceCapability.CompoundStreamWearableEyeOpenness:
                case DeviceCapability.CompoundStreamWearable3DGazePerEye:
                case DeviceCapability.CompoundStreamWearableUserPositionGuideXY:
                case DeviceCapability.CompoundStreamWearableTrackingImprovements:
                case DeviceCapability.CompoundStreamWearableConvergenceDistance:
                case DeviceCapability.CompoundStreamWearableImproveUserPositionHMD:
                case DeviceCapability.CompoundStreamWearableIncreaseEyeRelief:
                case DeviceCapability.DiagnosticImagesRetrieve:
                case DeviceCapability.RemoteWake:
                case DeviceCapability.PowerSave:
                case DeviceCapability.LogsRetrieve:
                case DeviceCapability.Faults:
                case DeviceCapability.Warnings:
                case DeviceCapability.GazePoint:
                case DeviceCapability.GazeOrigin:
                case DeviceCapability.EyePositionNormalized:
                case DeviceCapability.DigitalSyncPort:
                case DeviceCapability.DiagnosticsImage:
                case DeviceCapability.WearableConsumer:
                case DeviceCapability.WearableAdvanced:
                case DeviceCapability.WearableFoveatedGaze:
                case DeviceCapability.ResponsiveGazePoint:
                case DeviceCapability.ImageStream:
                case DeviceCapability.CleanIrStream:
                case DeviceCapability.CustomBinaryStream:
                case DeviceCapability.ImageCollectionStream:
                case DeviceCapability.WearableLimitedImageStream:
                case DeviceCapability.DataCollectionStream:
                case DeviceCapability.EntrancePupilPositionStream:
                case DeviceCapability.CameraImageStream:
                case DeviceCapability.WearableDiagnosticsImageStream:
                case DeviceCapability.WearableImageStream:
                    // These values are recognised but never reported as present. They drop to the
                    // final return false without logging. For example, GazePoint gives false
                    // silently.
                    break;
                default:
                    // Reached only for values not listed in any case. These are logged at info
                    // level, then they also fall through to return false.
                    this.LogInfo($"Unsupported capability: {deviceCapability}");
                    break;
            }

            // The shared exit for every case that breaks: the listed unsupported values and the
            // default branch alike.
            return false;
        }
    }
}
