/*
 * Presents a fixed set of device streams whose sources follow whichever device is current. Each
 * stream is a SwapStream wrapped around the current device's stream at construction. When the
 * device collection raises Changed, the handler takes a semaphore and re-points every wrapper at
 * the new device in two passes: first all data sources, fixed and custom, then all availability.
 * Custom byte streams are created on first request per id, cached in a lock-guarded dictionary,
 * and included in every later swap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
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
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;

namespace Tobii.Experience.Streaming.DeviceAdapter
{
    internal class Streams : IStreams
    {
        private readonly SwapStream<AmbientLightLevelData> _ambientLightLevelStream;
        private readonly SwapStream<GazeData> _gazeStream;
        private readonly SwapStream<PresenceData> _presenceStream;
        private readonly SwapStream<UserPresenceData> _userPresenceStream;
        private readonly SwapStream<FaceIdStateData> _faceIdStateStream;
        private readonly SwapStream<HeadPoseData> _headPoseStream;
        private readonly SwapStream<LowFreqHeadRotationData> _lowFreqHeadRotationStream;
        private readonly SwapStream<LowFreqHeadPositionData> _lowFreqHeadPositionStream;
        private readonly SwapStream<MultiFaceData> _multiFaceStream;
        private readonly SwapStream<UserPositionGuideData> _userPositionGuideStream;
        private readonly SwapStream<CameraData> _secondaryCameraImageStream;
        private readonly SwapStream<Domain.Streams.Device.DisplayArea.DisplayArea> _displayAreaStream;
        /// <summary>
        /// The device whose streams back the wrappers. It is replaced at the start of each swap and
        /// read by CustomStream when it builds a new wrapper.
        /// </summary>
        private IStreams _currentStreams;
        /// <summary>
        /// Kept so Dispose can unsubscribe the same handler from the same Changed event.
        /// </summary>
        private readonly IDevices _devices;

        /// <summary>
        /// These properties return the wrapper instances, not the device streams, so a caller's
        /// reference stays the same object across device changes.
        /// </summary>
        public IAvailabilityStream<AmbientLightLevelData> AmbientLightLevel => _ambientLightLevelStream;
        public IAvailabilityStream<GazeData> Gaze => _gazeStream;
        public IAvailabilityStream<PresenceData> Presence => _presenceStream;
        public IAvailabilityStream<UserPresenceData> UserPresence => _userPresenceStream;
        public IAvailabilityStream<FaceIdStateData> FaceIdState => _faceIdStateStream;
        public IAvailabilityStream<HeadPoseData> HeadPose => _headPoseStream;
        public IAvailabilityStream<LowFreqHeadRotationData> LowFreqHeadRotation => _lowFreqHeadRotationStream;
        public IAvailabilityStream<LowFreqHeadPositionData> LowFreqHeadPosition => _lowFreqHeadPositionStream;
        public IAvailabilityStream<MultiFaceData> MultiFace => _multiFaceStream;
        public IAvailabilityStream<UserPositionGuideData> UserPositionGuide => _userPositionGuideStream;
        public IAvailabilityStream<Domain.Streams.Device.DisplayArea.DisplayArea> DisplayArea => _displayAreaStream;
        public IAvailabilityStream<CameraData> SecondaryCameraImage => _secondaryCameraImageStream;

        /// <summary>
        /// An initial count of 1 makes this a mutex that can be held across awaits, which a lock
        /// statement cannot. Swaps are serialized with it, so a second Changed event waits until
        /// the first swap has finished both passes.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Keyed by custom stream id and guarded by locking on the dictionary itself. CustomStream
        /// and the snapshot in SwapDevice share that lock.
        /// </summary>
        private readonly Dictionary<uint, SwapStream<byte[]>> _customStreams = new Dictionary<uint, SwapStream<byte[]>>();

        public Streams(IDevices devices)
        {
            _devices = devices;
            // The handler is subscribed here, and the current device is read on the next line to
            // seed every wrapper below.
            devices.Changed += OnDevicesChanged;
            _currentStreams = devices.Device;
            _ambientLightLevelStream = new SwapStream<AmbientLightLevelData>(_currentStreams.AmbientLightLevel, true);
            _gazeStream = new SwapStream<GazeData>(_currentStreams.Gaze, false);
            _presenceStream = new SwapStream<PresenceData>(_currentStreams.Presence, true);
            _userPresenceStream = new SwapStream<UserPresenceData>(_currentStreams.UserPresence, true);
            _faceIdStateStream = new SwapStream<Domain.Streams.Device.FaceIdState.FaceIdStateData>(_currentStreams.FaceIdState, true);
            _headPoseStream = new SwapStream<HeadPoseData>(_currentStreams.HeadPose, false);
            _lowFreqHeadRotationStream = new SwapStream<LowFreqHeadRotationData>(_currentStreams.LowFreqHeadRotation, false);
            _lowFreqHeadPositionStream = new SwapStream<LowFreqHeadPositionData>(_currentStreams.LowFreqHeadPosition, false);
            _multiFaceStream = new SwapStream<MultiFaceData>(_currentStreams.MultiFace, false);
            _userPositionGuideStream = new SwapStream<UserPositionGuideData>(_currentStreams.UserPositionGuide, true);
            _secondaryCameraImageStream = new SwapStream<CameraData>(_currentStreams.SecondaryCameraImage, false);
            _displayAreaStream = new SwapStream<Domain.Streams.Device.DisplayArea.DisplayArea>(_currentStreams.DisplayArea, true);
        }

        /// <summary>
        /// An exception escaping an async void method cannot be awaited by whoever raised the
        /// event. Failures are therefore caught and logged here instead of propagating.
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
                // Only one swap runs at a time. A later device change queues here until the
                // current swap releases the semaphore in the finally block.
                await _semaphore.WaitAsync();
                await SwapDevice(device);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task SwapDevice(IStreams streams)
        {
            this.LogDebug("Swapping streams", null);
            // This is assigned before any wrapper is swapped. A CustomStream call that arrives
            // mid-swap therefore builds its new wrapper over the new device rather than the old
            // one.
            _currentStreams = streams;

            await _ambientLightLevelStream.Swap(_currentStreams.AmbientLightLevel);
            await _gazeStream.Swap(_currentStreams.Gaze);
            await _presenceStream.Swap(_currentStreams.Presence);
            await _userPresenceStream.Swap(_currentStreams.UserPresence);
            await _faceIdStateStream.Swap(_currentStreams.FaceIdState);
            await _headPoseStream.Swap(_currentStreams.HeadPose);
            await _lowFreqHeadRotationStream.Swap(_currentStreams.LowFreqHeadRotation);
            await _lowFreqHeadPositionStream.Swap(_currentStreams.LowFreqHeadPosition);
            await _multiFaceStream.Swap(_currentStreams.MultiFace);
            await _userPositionGuideStream.Swap(_currentStreams.UserPositionGuide);
            await _secondaryCameraImageStream.Swap(_currentStreams.SecondaryCameraImage);
            await _displayAreaStream.Swap(_currentStreams.DisplayArea);

            List<KeyValuePair<uint, SwapStream<byte[]>>> customStreams;
            // The dictionary is copied under the lock because awaiting inside a lock is not
            // allowed. The copy also lets CustomStream add entries during the awaits without
            // changing the collection being enumerated.
            lock (_customStreams)
            {
                customStreams = new List<KeyValuePair<uint, SwapStream<byte[]>>>(_customStreams);
            }
            foreach (var customStream in customStreams)
            {
                // Each cached id is requested again from the new device. For example, if ids 3 and
                // 7 are cached, the new device's CustomStream is called once for 3 and once for 7.
                await customStream.Value.Swap(streams.CustomStream(customStream.Key));
            }

            // The availability pass starts only after every data source, fixed and custom, has
            // been swapped. No wrapper's availability moves to the new device while another
            // wrapper still reads from the old one.
            await _ambientLightLevelStream.SwapAvailability();
            await _gazeStream.SwapAvailability();
            await _presenceStream.SwapAvailability();
            await _userPresenceStream.SwapAvailability();
            await _faceIdStateStream.SwapAvailability();
            await _headPoseStream.SwapAvailability();
            await _lowFreqHeadRotationStream.SwapAvailability();
            await _lowFreqHeadPositionStream.SwapAvailability();
            await _multiFaceStream.SwapAvailability();
            await _userPositionGuideStream.SwapAvailability();
            await _secondaryCameraImageStream.SwapAvailability();
            await _displayAreaStream.SwapAvailability();
			
			// This uses the same snapshot as the first pass. A custom stream created after the
			// snapshot was taken is not in this pass, but it was already built over the new
			// device.
			foreach (var customStream in customStreams)
			{
				await customStream.Value.SwapAvailability();
			}
        }

        public void Dispose()
        {
            // Dispose only detaches the handler. The wrappers stay on whatever device they last
            // swapped to.
            _devices.Changed -= OnDevicesChanged;
        }

        public IAvailabilityStream<byte[]> CustomStream(uint customStreamId)
        {
            lock (_customStreams)
            {
                // A repeat request for an id returns the same wrapper, so callers holding it keep
                // receiving data after later swaps.
                if (_customStreams.TryGetValue(customStreamId, out var swapStream))
                {
                    return swapStream;
                }

                // On the first request for an id, the stream comes from the current device, and
                // the wrapper is cached so every later SwapDevice re-points it.
                var customStream = _currentStreams.CustomStream(customStreamId);
                _customStreams[customStreamId] = new SwapStream<byte[]>(customStream, false);

                return _customStreams[customStreamId];
            }
        }
    }
}
