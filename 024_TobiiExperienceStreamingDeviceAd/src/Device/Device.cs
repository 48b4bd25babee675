/*
 * Presents one eye-tracking engine connection as a device: it exposes data streams, command
 * handlers and pass-through engine calls. Each stream and handler is built on first access and
 * cached, and most streams take their availability from a capability object that queries the
 * engine only on first use. Start runs a background loop that waits for engine callbacks,
 * dispatches them and refreshes time sync every 30 seconds. The loop ends when Stop clears the
 * loop flag and joins the thread, or when a firmware upgrade or connection failure is reported.
 * Dispose stops the loop before it releases the engine wrapper and the face-id state stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged;
using Tobii.Experience.Streaming.Domain.Streams.Device.Custom;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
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
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup;
using Tobii.Experience.Streaming.DeviceAdapter.Subscribers;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Tech.NETCommon.Timing;
using FacialLandmarks3dData = Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks.FacialLandmarks3dData;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class Device : IInternalDevice
    {
        /// <summary>
        /// Worker thread running ProcessDevice; it is non-null only between Start and Stop, and
        /// Stop returns early when it is null.
        /// </summary>
        private Thread _processDeviceThread;
        /// <summary>
        /// Loop flag written by Stop and read by the worker thread without the lock; volatile makes
        /// the write visible to the loop's checks.
        /// </summary>
        private volatile bool _processCallbacks;
        /// <summary>
        /// Serializes Start and Stop so that creating and tearing down the worker thread never
        /// interleave.
        /// </summary>
        private readonly object _lock;

        private readonly IStreamEngineWrapper _streamEngineWrapper;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// The engine is probed for capabilities only when Capabilities is first read, which
        /// usually happens through the first stream property that needs a flag.
        /// </summary>
        private readonly Lazy<IDeviceCapabilities> _deviceCapabilities;

        private IAvailabilityStream<AmbientLightLevelData> _ambientLightLevelStream;

        private IAvailabilityStream<GazeData> _gazeStream;

        private IAvailabilityStream<PresenceData> _presenceStream;

        private IAvailabilityStream<UserPresenceData> _userPresenceStream;

        private FaceIdStateStream _faceIdStateStream;

        private IAvailabilityStream<HeadPoseData> _headPoseStream;

        private IAvailabilityStream<LowFreqHeadRotationData> _lowFreqHeadRotationStream;

        private IAvailabilityStream<LowFreqHeadPositionData> _lowFreqHeadPositionStream;

        private IAvailabilityStream<MultiFaceData> _multiFaceStream;

        private IAvailabilityStream<UserPositionGuideData> _userPositionGuideStream;

        private IAvailabilityStream<CameraData> _secondaryCameraImageStream;

        private IAvailabilityStream<DisplayArea> _displayAreaStream;

        private IAvailabilityStream<DisplayId> _displayIdStream;

        private IAvailabilityStream<FacialLandmarks3dData> _facialLandmarksStream;

        private IAvailabilityStream<CameraSetChangedData> _remoteCamerasChangedStream;

        /// <summary>
        /// One custom stream per id: it is created on the first request for that id and returned on
        /// every later request.
        /// </summary>
        private readonly Dictionary<uint, IAvailabilityStream<byte[]>> _customStream = new Dictionary<uint, IAvailabilityStream<byte[]>>();

        private IInternalFaceIdEnrollmentHandler _faceIdEnrollmentHandler;

        private ICameraSelectionHandler _cameraSelectionHandler;

        private IPauseResumeDeviceHandler _pauseResumeDeviceHandler;

        /// <summary>
        /// Cached integration type; null means either not fetched yet or the fetch failed, so a
        /// failed lookup is tried again on the next read.
        /// </summary>
        private string _integrationType;

        private readonly IConfigurableCalibration _calibration;

        private readonly IUserNameProvider _userNameProvider;

        public IConfigurableCalibration Calibration => _calibration;

        public IDeviceCapabilities Capabilities => _deviceCapabilities.Value;

        public Uri Uri { get; }

        /// <summary>
        /// Example: the first read calls GetDeviceInfo, and on Success it caches
        /// deviceInfo.IntegrationType; on failure, or if that value is itself null, the next read
        /// queries the engine again.
        /// </summary>
        public string IntegrationType => _integrationType ?? (_integrationType = GetDeviceInfo(out DeviceInfo deviceInfo) == ResultCode.Success ? deviceInfo.IntegrationType : null);

        public MonotonicTimestamp Timestamp { get; }

        /// <summary>
        /// Each stream property builds its subscriber and stream once and caches them in its field;
        /// the capability flag passed as availability is read once, at creation.
        /// </summary>
        public IAvailabilityStream<AmbientLightLevelData> AmbientLightLevel => _ambientLightLevelStream ?? (_ambientLightLevelStream = new AmbientLightLevelStream(new AmbientLightLevelSubscriber(_streamEngineWrapper), Capabilities.HasAmbientLightLevel));

        public IAvailabilityStream<GazeData> Gaze => _gazeStream ?? (_gazeStream = new GazeDataStream(new GazeDataSubscriber(_streamEngineWrapper), Capabilities.HasGaze));

        public IAvailabilityStream<PresenceData> Presence => _presenceStream ?? (_presenceStream = new PresenceStream(new PresenceSubscriber(_streamEngineWrapper), Capabilities.HasPresence));

        public IAvailabilityStream<UserPresenceData> UserPresence => _userPresenceStream ?? (_userPresenceStream = new UserPresenceStream(new UserPresenceSubscriber(_streamEngineWrapper), Capabilities.HasUserPresence));

        /// <summary>
        /// A null user name becomes an empty string here; later name changes reach the handler
        /// through UserNameChanged, but only once this handler exists.
        /// </summary>
        public IFaceIdEnrollmentHandler FaceIdEnrollmentHandler => _faceIdEnrollmentHandler ?? (_faceIdEnrollmentHandler = new FaceIdEnrollmentHandler(this, _userNameProvider.UserName ?? string.Empty, Capabilities.HasFaceId));

        public ICameraSelectionHandler CameraSelectionHandler => _cameraSelectionHandler ?? (_cameraSelectionHandler = new CameraSelectionHandler(this, Capabilities.HasRemoteCamerasChanged));

        public IPauseResumeDeviceHandler PauseResumeDeviceHandler => _pauseResumeDeviceHandler ?? (_pauseResumeDeviceHandler = new PauseResumeDeviceHandler(this));

        /// <summary>
        /// Reading FaceIdState also creates the enrollment handler if needed, because the state
        /// stream is built around that handler's internal interface.
        /// </summary>
        public IReadinessStream<FaceIdStateData> FaceIdState => _faceIdStateStream ?? (_faceIdStateStream = new FaceIdStateStream(FaceIdEnrollmentHandler as IInternalFaceIdEnrollmentHandler, new FaceIdStateSubscriber(_streamEngineWrapper)));

        public IAvailabilityStream<HeadPoseData> HeadPose => _headPoseStream ?? (_headPoseStream = new HeadPoseStream(new HeadPoseSubscriber(_streamEngineWrapper), Capabilities.HasHeadPose));

        public IAvailabilityStream<LowFreqHeadRotationData> LowFreqHeadRotation => _lowFreqHeadRotationStream ?? (_lowFreqHeadRotationStream = new LowFreqHeadRotationStream(new LowFreqHeadRotationSubscriber(_streamEngineWrapper), Capabilities.HasLowFreqHeadRotation));

        public IAvailabilityStream<LowFreqHeadPositionData> LowFreqHeadPosition => _lowFreqHeadPositionStream ?? (_lowFreqHeadPositionStream = new LowFreqHeadPositionStream(new LowFreqHeadPositionSubscriber(_streamEngineWrapper), Capabilities.HasLowFreqHeadPosition));

        public IAvailabilityStream<MultiFaceData> MultiFace => _multiFaceStream ?? (_multiFaceStream = new MultiFaceStream(new MultiFaceSubscriber(_streamEngineWrapper), Capabilities.HasMultiFace));

        public IAvailabilityStream<UserPositionGuideData> UserPositionGuide => _userPositionGuideStream ?? (_userPositionGuideStream = new UserPositionGuideStream(new UserPositionGuideSubscriber(_streamEngineWrapper), Capabilities.HasUserPositionGuide));

        public IAvailabilityStream<CameraData> SecondaryCameraImage => _secondaryCameraImageStream ?? (_secondaryCameraImageStream = new SecondaryCameraImageStream(new SecondaryCameraImageSubscriber(_streamEngineWrapper), Capabilities.HasSecondaryCameraImage));

        /// <summary>
        /// Display area and display id streams are always created as available, not gated by a
        /// capability flag.
        /// </summary>
        public IAvailabilityStream<DisplayArea> DisplayArea => _displayAreaStream ?? (_displayAreaStream = new DisplayAreaStream(new DisplayAreaSubscriber(_streamEngineWrapper), true));

        public IAvailabilityStream<DisplayId> DisplayId => _displayIdStream ?? (_displayIdStream = new DisplayIdStream(new DisplayIdSubscriber(_streamEngineWrapper), true));

        public IAvailabilityStream<FacialLandmarks3dData> FacialLandmarks3d => _facialLandmarksStream ?? (_facialLandmarksStream = new FacialLandmarks3dStream(new FacialLandmarks3dSubscriber(_streamEngineWrapper), Capabilities.HasFacialLandmarks3d));

        public IAvailabilityStream<CameraSetChangedData> CameraSetChanged => _remoteCamerasChangedStream ?? (_remoteCamerasChangedStream = new CameraSetChangedStream(new CameraSetChangedSubscriber(_streamEngineWrapper), Capabilities.HasRemoteCamerasChanged));

        /// <summary>
        /// Example: the first CustomStream(5) creates a subscription for id 5, which is available
        /// only if the support query returns Success and reports isSupported true; a second call
        /// returns that same instance without querying again.
        /// </summary>
        public IAvailabilityStream<byte[]> CustomStream(uint customStreamId) => _customStream.TryGetValue(customStreamId, out IAvailabilityStream<byte[]> value) ? value : _customStream[customStreamId] = new CustomStream(new CustomSubscription(_streamEngineWrapper, customStreamId), _streamEngineWrapper.Partner.InternalStreamSupported(SEC_InternalStreamType.CustomBinary, out bool isSupported) == ResultCode.Success & isSupported);

        public Device(IStreamEngineWrapper streamEngineWrapper, Uri uri, ITimeProvider timeProvider, IUserNameProvider userNameProvider, bool extendedCapabilitiesCheck)
        {
            _timeProvider = timeProvider;
            // Records when the device was created, as read from the injected time provider.
            Timestamp = _timeProvider.Timestamp;

            _userNameProvider = userNameProvider;
            // Subscribes to user name changes; Dispose unsubscribes, so the provider releases its
            // reference to this device.
            _userNameProvider.Changed += UserNameChanged;

            _lock = new object();
            _streamEngineWrapper = streamEngineWrapper;
            // The capability probe is deferred; the lambda captures extendedCapabilitiesCheck for
            // when it finally runs.
            _deviceCapabilities = new Lazy<IDeviceCapabilities>(() => new DeviceCapabilities(_streamEngineWrapper, extendedCapabilitiesCheck));
            _calibration = new ConfigurableCalibration(streamEngineWrapper);
            Uri = uri;
        }

        /// <summary>
        /// Each getter forwards to the wrapper and replaces the out value with null on any
        /// non-Success code, so callers get either full data or null.
        /// </summary>
        public ResultCode GetDeviceInfo(out DeviceInfo deviceInfo)
        {
            ResultCode rc = _streamEngineWrapper.GetDeviceInfo(out deviceInfo);
            if (rc != ResultCode.Success)
            {
                deviceInfo = null;
            }

            return rc;
        }

        public ResultCode GetDisplayArea(out DisplayArea displayArea)
        {
            ResultCode rc = _streamEngineWrapper.GetDisplayArea(out displayArea);
            if (rc != ResultCode.Success)
            {
                displayArea = null;
            }

            return rc;
        }

        public ResultCode GetDisplayId(out DisplayId displayId)
        {
            ResultCode rc = _streamEngineWrapper.GetDisplayId(out displayId);
            if (rc != ResultCode.Success)
            {
                displayId = null;
            }

            return rc;
        }

        public ResultCode GetMountingGeometry(out EyetrackerMountingGeometry geometry)
        {
            ResultCode rc = _streamEngineWrapper.GetMountingGeometry(out geometry);
            if (rc != ResultCode.Success)
            {
                geometry = null;
            }

            return rc;
        }

        /// <summary>
        /// Face-id and camera operations go through the wrapper's Internal interface and reduce the
        /// result code to a bool, so the specific failure code is not passed on.
        /// </summary>
        public bool Enroll(FaceIdParameters parameters, out FaceIdEnrollResult result) =>
            _streamEngineWrapper.Internal.FaceIdEnroll(parameters, out result) == ResultCode.Success;

        public bool EnrollClear(FaceIdParameters parameters) =>
            _streamEngineWrapper.Internal.FaceIdClear(parameters) == ResultCode.Success;

        public bool SetParameters(FaceIdParameters parameters) =>
            _streamEngineWrapper.Internal.SetFaceIdParameters(parameters) == ResultCode.Success;

        public bool GetState(out FaceIdStateData state) =>
            _streamEngineWrapper.Internal.GetFaceIdState(out state) == ResultCode.Success;

        /// <summary>
        /// Runs the camera enumeration on the thread pool; a failed enumeration produces a null
        /// result rather than a faulted task.
        /// </summary>
        public Task<IEnumerable<ICamera>> EnumerateCameras() =>
            Task.Run<IEnumerable<ICamera>>(() =>
                _streamEngineWrapper.Internal.EnumerateRemoteCameras(out IEnumerable<ICamera> cameras) ==
                ResultCode.Success
                    ? cameras
                    : null);

        public bool SelectCamera(string devicePath) =>
            _streamEngineWrapper.Internal.SelectRemoteCamera(devicePath) == ResultCode.Success;

        /// <summary>
        /// Setters, unlike the face-id calls, return the engine's result code unchanged.
        /// </summary>
        public ResultCode SetDisplayArea(DisplayArea displayArea) =>
            _streamEngineWrapper.SetDisplayArea(displayArea);

        public ResultCode SetDisplayId(DisplayId displayId) =>
            _streamEngineWrapper.SetDisplayId(displayId);

        public void Dispose()
        {
            // Stop joins the worker thread first, so the loop is no longer calling into the
            // wrapper when the wrapper is disposed.
            Stop();
            _userNameProvider.Changed -= UserNameChanged;
            _streamEngineWrapper?.Dispose();
            _faceIdStateStream?.Dispose();
        }

        public void Start()
        {
            // Each call creates and starts a new worker thread; the flag is set before Start so
            // that the loop's first check passes.
            lock (_lock)
            {
                this.LogInfo($"Starting device: {Uri?.OriginalString}");
                // A background thread does not keep the process alive if Stop is never called.
                _processDeviceThread = new Thread(ProcessDevice) { IsBackground = true };
                _processCallbacks = true;
                _processDeviceThread.Start();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                // A null thread means the device was never started or is already stopped, so
                // repeated Stop or Dispose calls do nothing.
                if (_processDeviceThread == null) { return; }
                this.LogInfo($"Stopping device: {Uri?.OriginalString}");

                // Attempt to notify listeners that the device has suspended streaming
                if (_remoteCamerasChangedStream?.Publisher is OutboundEndpoint<CameraSetChangedData> endpoint &&
                    endpoint.HasAttachedReceivers)
                {
                    // Sends an empty camera-set message and blocks until it completes, while still
                    // holding the lock; this happens only if the camera-set stream was created and
                    // has receivers.
                    endpoint.Send(new CameraSetChangedData())
                        .GetAwaiter()
                        .GetResult();
                }
                
                // After the flag is cleared, Join waits without a timeout until the current
                // WaitForCallbacks returns and the loop exits; if the loop already broke out on a
                // failure, Join returns at once.
                _processCallbacks = false;
                _processDeviceThread.Join(Timeout.InfiniteTimeSpan);
                _processDeviceThread = null;
            }
        }

        private void ProcessDevice()
        {
            this.LogInfo($"Starting event loop for device: {Uri?.OriginalString}");

            // Time of the last time-sync refresh, which starts at loop entry.
            MonotonicTimestamp updateTimeSyncTimestamp = _timeProvider.Timestamp;

            while (_processCallbacks)
            {
                try
                {
                    // WaitForCallbacks blocks; the flag is checked again after it returns so that
                    // no callbacks are processed once Stop has cleared it.
                    _streamEngineWrapper.WaitForCallbacks();
                    if (_processCallbacks)
                    {
                        // stop processing callbacks if device was put in firmware mode (occurs during a firmware upgrade)
                        ResultCode result = _streamEngineWrapper.ProcessCallbacks();
                        // Non-Success codes other than the ones below are ignored and the loop
                        // continues.
                        if (result != ResultCode.Success)
                        {
                            if (result == ResultCode.FirmwareUpgradeInProgress)
                            {
                                this.LogInfo("Connection failed due to firmware update, stopping event loop");
                                // Leaving the loop ends the thread, but _processDeviceThread stays
                                // set, so a later Stop still logs, notifies and joins, and the
                                // join returns immediately.
                                break;
                            }
                            if (result == ResultCode.ConnectionFailed || result == ResultCode.ConnectionFailedDriver)
                            {
                                this.LogInfo("Connection failed, stopping event loop");
                                break;
                            }
                        }
                    }
                    // Example: if 31 seconds have passed since the last sync, UpdateTimeSync runs
                    // and the mark resets; this check also runs on iterations where no callbacks
                    // were processed.
                    if (_timeProvider.Timestamp - updateTimeSyncTimestamp > TimeSpan.FromSeconds(30))
                    {
                        _streamEngineWrapper.UpdateTimeSync();
                        updateTimeSyncTimestamp = _timeProvider.Timestamp;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged at debug level and swallowed, so a single failing
                    // iteration does not end the loop.
                    this.LogDebug("Internal error while processing callbacks", ex);
                }

                // A 1 ms pause between iterations keeps the loop from spinning when
                // WaitForCallbacks returns at once.
                Thread.Sleep(1);
            }
        }

        private void UserNameChanged(object sender, EventArgs e)
        {
            // Before the handler is created there is nothing to update; the handler reads the
            // current name when FaceIdEnrollmentHandler first builds it.
            if (_faceIdEnrollmentHandler != null)
            {
                _faceIdEnrollmentHandler.UserName = _userNameProvider.UserName;
            }
        }

        public void PauseDevice()
        {
            // Pause and resume go straight to the wrapper's Partner interface, and any result from
            // that call is discarded.
            _streamEngineWrapper.Partner.PauseDevice();
        }

        public void ResumeDevice()
        {
            _streamEngineWrapper.Partner.ResumeDevice();
        }
    }
}
