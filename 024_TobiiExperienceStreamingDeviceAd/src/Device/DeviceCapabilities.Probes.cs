using System;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal partial class DeviceCapabilities
    {
        private bool AmbientLightLevelAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasAmbientLightLevel),
                () => InternalCapability(SEC_InternalCapabilityType.AmbientLightLevel),
                () => _streamEngineWrapper.Internal.AmbientLightLevelSubscribe(_ => { }));

        private bool GazeAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasGaze),
                () => _streamEngineWrapper.StreamSupported(SEC_StreamType.GazeData, out var supported) == ResultCode.Success && supported,
                () => _streamEngineWrapper.GazeDataSubscribe(_ => { }));

        private bool PresenceAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasPresence),
                () => InternalCapability(SEC_InternalCapabilityType.Presence),
                () => _streamEngineWrapper.Partner.PresenceSubscribe(_ => { }));

        private bool FaceIdAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasFaceId),
                () => InternalCapability(SEC_InternalCapabilityType.FaceId),
                () => _streamEngineWrapper.Internal.FaceIdStateSubscribe(_ => { }));

        private bool LowFreqHeadRotationAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasLowFreqHeadRotation),
                () => InternalStream(SEC_InternalStreamType.LowFreqHeadRotation),
                () => _streamEngineWrapper.Experimental.LowFreqHeadRotationSubscribe(_ => { }));

        private bool LowFreqHeadPositionAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasLowFreqHeadPosition),
                () => InternalStream(SEC_InternalStreamType.LowFreqHeadPosition),
                () => _streamEngineWrapper.Partner.LowFreqHeadPositionSubscribe(_ => { }));

        private bool MultiFaceAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasMultiFace),
                () => InternalStream(SEC_InternalStreamType.MultiFace),
                () => _streamEngineWrapper.Internal.MultiFaceSubscribe(_ => { }));

        private bool SecondaryCameraImageAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasSecondaryCameraImage),
                () => InternalStream(SEC_InternalStreamType.SecondaryCameraImage),
                () => _streamEngineWrapper.Partner.SecondaryCameraImageSubscribe(_ => { }));

        private bool FacialLandmarks3dAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasFacialLandmarks3d),
                () => InternalStream(SEC_InternalStreamType.FacialLandmarks3d),
                () => _streamEngineWrapper.Partner.FacialLandmark3dSubscribe(_ => { }));

        private bool RemoteCamerasAvailable(bool extendedCapabilitiesCheck) =>
            Probe(extendedCapabilitiesCheck, nameof(HasRemoteCamerasChanged),
                () => InternalCapability(SEC_InternalCapabilityType.RemoteCameraListener),
                () => _streamEngineWrapper.Internal.RemoteCamerasChangedSubscribe(() => { }));

        /// <summary>
        /// The plain probe asks the device whether it supports the feature. The extended probe
        /// subscribes to it (the constructor unsubscribes afterwards): a refusal for lack of
        /// support or licence means the feature is absent; any other failure is logged and counts
        /// as absent too.
        /// </summary>
        private bool Probe(bool extendedCapabilitiesCheck, string name, Func<bool> supported, Func<ResultCode> subscribe)
        {
            if (!extendedCapabilitiesCheck)
            {
                return supported();
            }

            var resultCode = subscribe();
            if (resultCode == ResultCode.Success)
            {
                return true;
            }
            if (!IsUnavailableResultCode(resultCode))
            {
                this.LogInfo($"Probing {name} failed: {resultCode}");
            }
            return false;
        }

        private bool InternalCapability(SEC_InternalCapabilityType capability) =>
            _streamEngineWrapper.Partner.InternalCapabilitySupported(capability, out var supported) == ResultCode.Success && supported;

        private bool InternalStream(SEC_InternalStreamType stream) =>
            _streamEngineWrapper.Partner.InternalStreamSupported(stream, out var supported) == ResultCode.Success && supported;
    }
}
