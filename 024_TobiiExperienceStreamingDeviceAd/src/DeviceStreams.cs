/*
 * Exposes one fixed set of device data streams that follow whichever device the devices object
 * currently holds, so callers keep the same stream objects across device changes. Each named
 * stream is a swap wrapper around the current device's stream, and custom streams are wrapped
 * lazily per id and cached. When Changed is raised, the async handler takes a one-slot semaphore.
 * SwapDevice then retargets every wrapper first and makes a second pass that swaps availability or
 * readiness. Dispose only detaches the Changed handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using System.Collections.Generic;

namespace Tobii.Experience.Streaming.DeviceAdapter
{
    internal class DeviceStreams : IDeviceStreams
    {
        public IAvailabilityStream<AmbientLightLevelData> AmbientLightLevel => _ambientLightLevelStream;
        public IAvailabilityStream<GazeData> Gaze => _gazeStream;
        public IAvailabilityStream<PresenceData> Presence => _presenceStream;
        public IAvailabilityStream<UserPresenceData> UserPresence => _userPresenceStream;
        public IReadinessStream<FaceIdStateData> FaceIdState => _faceIdStateStream;
        public IAvailabilityStream<HeadPoseData> HeadPose => _headPoseStream;
        public IAvailabilityStream<LowFreqHeadRotationData> LowFreqHeadRotation => _lowFreqHeadRotationStream;
        public IAvailabilityStream<LowFreqHeadPositionData> LowFreqHeadPosition => _lowFreqHeadPositionStream;
        public IAvailabilityStream<MultiFaceData> MultiFace => _multiFaceStream;
        public IAvailabilityStream<UserPositionGuideData> UserPositionGuide => _userPositionGuideStream;
        public IAvailabilityStream<DisplayArea> DisplayArea => _displayAreaStream;
        public IAvailabilityStream<DisplayId> DisplayId => _displayIdStream;
        public IAvailabilityStream<CameraData> SecondaryCameraImage => _secondaryCameraImageStream;
        public IAvailabilityStream<FacialLandmarks3dData> FacialLandmarks3d => _facialLandmarks3dStream;
        public IAvailabilityStream<CameraSetChangedData> CameraSetChanged => _cameraSetChangedStream;

        /// <summary>
        /// The first call for an id wraps the current device's custom stream and stores the
        /// wrapper. Later calls with the same id return that stored wrapper, so calling
        /// CustomStream(5) twice yields one object. Keeping it in the dictionary is what lets
        /// SwapDevice retarget it on the next device change.
        /// </summary>
        public IAvailabilityStream<byte[]> CustomStream(uint customStreamId)
        {
            SwapStream<byte[]> customStream;
            // The dictionary is not guarded by the semaphore; it is locked on itself because a call
            // here can run alongside SwapDevice.
            lock (_customStreams)
            {
                if (!_customStreams.TryGetValue(customStreamId, out customStream))
                {
                    IAvailabilityStream<byte[]> newCustomStream = _currentDeviceStreams.CustomStream(customStreamId);
                    _customStreams[customStreamId] = new SwapStream<byte[]>(newCustomStream);
                }

                return _customStreams[customStreamId];
            }
        }

        private readonly SwapStream<AmbientLightLevelData> _ambientLightLevelStream;
        private readonly SwapStream<GazeData> _gazeStream;
        private readonly SwapStream<PresenceData> _presenceStream;
        private readonly SwapStream<UserPresenceData> _userPresenceStream;
        private readonly SwapStreamWithReadiness<FaceIdStateData> _faceIdStateStream;
        private readonly SwapStream<HeadPoseData> _headPoseStream;
        private readonly SwapStream<LowFreqHeadRotationData> _lowFreqHeadRotationStream;
        private readonly SwapStream<LowFreqHeadPositionData> _lowFreqHeadPositionStream;
        private readonly SwapStream<MultiFaceData> _multiFaceStream;
        private readonly SwapStream<UserPositionGuideData> _userPositionGuideStream;
        private readonly SwapStream<CameraData> _secondaryCameraImageStream;
        private readonly SwapStream<DisplayArea> _displayAreaStream;
        private readonly SwapStream<DisplayId> _displayIdStream;
        private readonly SwapStream<FacialLandmarks3dData> _facialLandmarks3dStream;
        private readonly SwapStream<CameraSetChangedData> _cameraSetChangedStream;

        /// <summary>
        /// With a count of one, only one UpdateDevice can run SwapDevice at a time. A second device
        /// change waits until every stream from the first has been retargeted and had its
        /// availability swapped.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Custom stream wrappers keyed by stream id; CustomStream adds entries and nothing here
        /// removes them.
        /// </summary>
        private readonly Dictionary<uint, SwapStream<byte[]>> _customStreams = new Dictionary<uint, SwapStream<byte[]>>();

        /// <summary>
        /// Device whose streams the wrappers currently point to; SwapDevice writes it under the
        /// dictionary lock.
        /// </summary>
        private IDeviceStreams _currentDeviceStreams;
        private readonly IDevices _devices;

        public DeviceStreams(IDevices devices)
        {
            _devices = devices;
            devices.Changed += OnDevicesChanged;
            // The device held at construction is the first target of every wrapper.
            _currentDeviceStreams = devices.Device;
            // Only some streams get the extra true argument: ambient light level, presence, user
            // presence, face ID state, user position guide, display area and display ID. It is
            // given once here and is not passed again on Swap.
            _ambientLightLevelStream = new SwapStream<AmbientLightLevelData>(_currentDeviceStreams.AmbientLightLevel, true);
            _gazeStream = new SwapStream<GazeData>(_currentDeviceStreams.Gaze);
            _presenceStream = new SwapStream<PresenceData>(_currentDeviceStreams.Presence, true);
            _userPresenceStream = new SwapStream<UserPresenceData>(_currentDeviceStreams.UserPresence, true);
            _faceIdStateStream = new SwapStreamWithReadiness<FaceIdStateData>(_currentDeviceStreams.FaceIdState, true);
            _headPoseStream = new SwapStream<HeadPoseData>(_currentDeviceStreams.HeadPose);
            _lowFreqHeadRotationStream = new SwapStream<LowFreqHeadRotationData>(_currentDeviceStreams.LowFreqHeadRotation);
            _lowFreqHeadPositionStream = new SwapStream<LowFreqHeadPositionData>(_currentDeviceStreams.LowFreqHeadPosition);
            _multiFaceStream = new SwapStream<MultiFaceData>(_currentDeviceStreams.MultiFace);
            _userPositionGuideStream = new SwapStream<UserPositionGuideData>(_currentDeviceStreams.UserPositionGuide, true);
            _secondaryCameraImageStream = new SwapStream<CameraData>(_currentDeviceStreams.SecondaryCameraImage);
            _displayAreaStream = new SwapStream<DisplayArea>(_currentDeviceStreams.DisplayArea, true);
            _displayIdStream = new SwapStream<DisplayId>(_currentDeviceStreams.DisplayId, true);
            _facialLandmarks3dStream = new SwapStream<FacialLandmarks3dData>(_currentDeviceStreams.FacialLandmarks3d);
            _cameraSetChangedStream = new SwapStream<CameraSetChangedData>(_currentDeviceStreams.CameraSetChanged);
        }

        /// <summary>
        /// Event handlers are async void, so an exception cannot reach the code that raised
        /// Changed. It is caught here and logged at debug level instead.
        /// </summary>
        private async void OnDevicesChanged(object sender, IInternalDevice device)
        {
            try
            {
                await UpdateDevice(device);
            }
            catch (Exception e)
            {
                this.LogDebug("Error updating device: " + e.Message, e);
            }
        }

        private async Task UpdateDevice(IInternalDevice device)
        {
            try
            {
                // Waiting asynchronously keeps the event thread free while an earlier swap
                // finishes. The finally releases the slot even when a Swap call throws, so later
                // device changes are not blocked.
                await _semaphore.WaitAsync();
                await SwapDevice(device);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task SwapDevice(IDeviceStreams deviceStreams)
        {
            this.LogDebug("Swapping streams");
            // Setting the new device and copying the dictionary happen under the same lock that
            // CustomStream takes. A custom stream requested before this point is in the copy and
            // is retargeted below. One requested after it is created from the new device already,
            // so no wrapper is left on the old device.
            List<KeyValuePair<uint, SwapStream<byte[]>>> customStreams;
            lock (_customStreams)
            {
                _currentDeviceStreams = deviceStreams;
                customStreams = new List<KeyValuePair<uint, SwapStream<byte[]>>>(_customStreams);
            }
            // First pass: every wrapper, named and custom, is pointed at the new device's stream
            // before any availability changes.
            await _ambientLightLevelStream.Swap(_currentDeviceStreams.AmbientLightLevel);
            await _gazeStream.Swap(_currentDeviceStreams.Gaze);
            await _presenceStream.Swap(_currentDeviceStreams.Presence);
            await _userPresenceStream.Swap(_currentDeviceStreams.UserPresence);
            await _faceIdStateStream.Swap(_currentDeviceStreams.FaceIdState);
            await _headPoseStream.Swap(_currentDeviceStreams.HeadPose);
            await _lowFreqHeadRotationStream.Swap(_currentDeviceStreams.LowFreqHeadRotation);
            await _lowFreqHeadPositionStream.Swap(_currentDeviceStreams.LowFreqHeadPosition);
            await _multiFaceStream.Swap(_currentDeviceStreams.MultiFace);
            await _userPositionGuideStream.Swap(_currentDeviceStreams.UserPositionGuide);
            await _secondaryCameraImageStream.Swap(_currentDeviceStreams.SecondaryCameraImage);
            await _displayAreaStream.Swap(_currentDeviceStreams.DisplayArea);
            await _displayIdStream.Swap(_currentDeviceStreams.DisplayId);
            await _facialLandmarks3dStream.Swap(_currentDeviceStreams.FacialLandmarks3d);
            await _cameraSetChangedStream.Swap(_currentDeviceStreams.CameraSetChanged);
            foreach (var customStream in customStreams)
            {
                // The new device's stream is fetched by id from the argument rather than through
                // this class's CustomStream, so the cached wrapper is kept and retargeted instead
                // of being replaced.
                await customStream.Value.Swap(deviceStreams.CustomStream(customStream.Key));
            }

            // Second pass: availability is swapped only after all streams have their new targets,
            // with readiness used for the face ID state stream. Anything reacting to an
            // availability change therefore sees every stream already on the new device.
            await _ambientLightLevelStream.SwapAvailability();
            await _gazeStream.SwapAvailability();
            await _presenceStream.SwapAvailability();
            await _userPresenceStream.SwapAvailability();
            await _faceIdStateStream.SwapReadiness();
            await _headPoseStream.SwapAvailability();
            await _lowFreqHeadRotationStream.SwapAvailability();
            await _lowFreqHeadPositionStream.SwapAvailability();
            await _multiFaceStream.SwapAvailability();
            await _userPositionGuideStream.SwapAvailability();
            await _secondaryCameraImageStream.SwapAvailability();
            await _displayAreaStream.SwapAvailability();
            await _displayIdStream.SwapAvailability();
            await _facialLandmarks3dStream.SwapAvailability();
            await _cameraSetChangedStream.SwapAvailability();
            foreach (var customStream in customStreams)
            {
                await customStream.Value.SwapAvailability();
            }
        }

        /// <summary>
        /// Only detaches from Changed. After this, device changes no longer reach the wrappers,
        /// which stay pointed at the last device.
        /// </summary>
        public void Dispose()
        {
            _devices.Changed -= OnDevicesChanged;
        }
    }
}
