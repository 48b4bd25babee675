/*
 * Wraps one native Stream Engine device handle. The constructor reads the device info and asks the
 * native library which public and internal capabilities and streams it supports, then maps them to
 * the library's own CapabilityType and StreamType lists. A FaceIdContext is created when the
 * face-id stream is present, so the constructor's call order matters: capabilities, then streams,
 * then face id. Start runs a background thread that waits for and dispatches native callbacks
 * until Stop clears a volatile flag and joins it, while Pause and Resume forward to the native
 * pause and resume calls. Every state change goes through the State setter, which logs it and
 * raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.Extensions;
using Tobii.Tech.NETCommon.TrackingDevice.FaceId;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    internal class Device : IInternalDevice
    {
        /// <summary>
        /// Public streams reported by the native library that have a mapping here; filled once in
        /// the constructor and exposed through SupportedStreams without copying.
        /// </summary>
        private readonly List<StreamType> _supportedStreams = new List<StreamType>();
        /// <summary>
        /// Internal streams, plus the FaceIdState, Presence and AmbientLightLevel entries that
        /// UpdateSupportedStreams adds from capabilities rather than from native stream queries.
        /// </summary>
        private readonly List<StreamType> _internalSupportedStreams = new List<StreamType>();
        /// <summary>
        /// Public capabilities that are supported and mapped; filled once in the constructor before
        /// the stream lists, which depend on them.
        /// </summary>
        private readonly List<CapabilityType> _supportedCapabilities = new List<CapabilityType>();
        /// <summary>
        /// Internal capabilities that are supported and mapped, for example FaceId, Presence and
        /// AmbientLightLevel, which later turn into synthetic stream entries.
        /// </summary>
        private readonly List<CapabilityType> _internalSupportedCapabilities = new List<CapabilityType>();

        /// <summary>
        /// The callback thread. It is null until Start and again after Stop, and Stop treats null
        /// as "nothing to stop".
        /// </summary>
        private Thread _processDeviceThread;
        /// <summary>
        /// Written by Start and Stop under _lock and read by the callback thread without the lock,
        /// so volatile makes a cleared flag visible to the loop.
        /// </summary>
        private volatile bool _processCallbacks;
        /// <summary>
        /// Backing field for State. Change it only through the State setter so the log entry and
        /// the Changed event are not skipped.
        /// </summary>
        private DeviceState _status;

        /// <summary>
        /// Serializes Start, Stop, Pause and Resume. The callback thread and Invoke do not take it.
        /// </summary>
        private readonly object _lock;
        /// <summary>
        /// Native device handle from the factory. Start, Pause and Resume refuse to run when it is
        /// zero.
        /// </summary>
        private readonly nint _context;

        /// <summary>
        /// Raised synchronously on whichever thread changes State, which can be the background
        /// callback thread when the connection drops or firmware is updating.
        /// </summary>
        public event EventHandler<DeviceState> Changed;

        public nint Context => _context;
        public FaceIdContext FaceIdContext { get; private set; }
        public Uri Uri { get; }
        public DeviceInfo DeviceInfo { get; private set; }
        public IEnumerable<StreamType> SupportedStreams => _supportedStreams;
        public IEnumerable<StreamType> InternalSupportedStreams => _internalSupportedStreams;
        public IEnumerable<CapabilityType> SupportedCapabilities => _supportedCapabilities;
        public IEnumerable<CapabilityType> InternalSupportedCapabilities => _internalSupportedCapabilities;

        public DeviceState State
        {
            get => _status;
            // Setting the current value again is a no-op: no log entry and no Changed event.
            // Repeated Pause calls therefore notify subscribers only once.
            private set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                this.LogInfo($"Status changed to {_status} for device: {Uri?.OriginalString}");
                Changed?.Invoke(this, _status);
            }
        }

        /// <summary>
        /// The order of the calls below matters. UpdateSupportedStreams asks SupportsCapability
        /// about this device, so capabilities must already be filled. InitFaceIdContext asks
        /// SupportsStream, so streams must already be filled.
        /// </summary>
        public Device(Uri uri, nint context, IUserNameProvider userNameProvider)
        {
            Uri = uri;
            _context = context;
            _lock = new object();
            // No handler can be attached yet inside the constructor, so this only logs.
            State = DeviceState.Created;
            GetDeviceInfo();
            UpdateSupportedCapabilities();
            UpdateSupportedStreams();
            InitFaceIdContext(userNameProvider);
        }

        /// <summary>
        /// Returns false without starting anything when there is no native handle. Otherwise it
        /// starts the callback loop and reports Started.
        /// </summary>
        public bool Start()
        {
            lock (_lock)
            {
                if (Context == IntPtr.Zero)
                {
                    return false;
                }

                this.LogInfo($"Starting device: {Uri?.OriginalString}");
                _processDeviceThread = new Thread(ProcessDevice)
                {
                    IsBackground = true
                };
                // The flag must be true before the thread starts, or the loop's while condition
                // could fail at once and the thread would exit immediately.
                _processCallbacks = true;
                _processDeviceThread.Start();
                State = DeviceState.Started;
                return true;
            }
        }

        /// <summary>
        /// Does nothing if Start never created a thread. Otherwise it stops the loop, waits for it,
        /// sets Stopped and disposes the face-id context. A later Start does not recreate that
        /// context.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_processDeviceThread == null)
                {
                    return;
                }

                this.LogInfo($"Stopping device: {Uri?.OriginalString}");
                // The loop sees this only after its current tobii_wait_for_callbacks call returns,
                // so the join below can wait as long as that call blocks.
                _processCallbacks = false;

                // Waits with no timeout. If the loop already ended on its own after a disconnect
                // or firmware update, Join returns at once and State still moves to Stopped.
                _processDeviceThread.Join(Timeout.InfiniteTimeSpan);
                _processDeviceThread = null;

                State = DeviceState.Stopped;

                FaceIdContext?.Dispose();
                FaceIdContext = null;
            }
        }

        /// <summary>
        /// Returns true and sets Paused only when the native pause reports no error. Any other
        /// native result leaves State unchanged and returns false.
        /// </summary>
        public bool Pause()
        {
            lock (_lock)
            {
                if (Context == IntPtr.Zero)
                {
                    return false;
                }

                var result = PartnerInterop.tobii_pause_device(Context);

                if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    State = DeviceState.Paused;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The counterpart to Pause: on success it puts State back to Started, which is also the
        /// state Start sets.
        /// </summary>
        public bool Resume()
        {
            lock (_lock)
            {
                if (Context == IntPtr.Zero)
                {
                    return false;
                }

                var result = PartnerInterop.tobii_resume_device(Context);

                if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    State = DeviceState.Started;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Runs a native call, and if it fails with either connection-failed code, reconnects the
        /// device and runs the same call once more. The retry's result is discarded, other error
        /// codes are ignored, and nothing is returned to the caller.
        /// </summary>
        public void Invoke(Func<tobii_error_t> func)
        {
            var error = func.Invoke();
            if (error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED || error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED_DRIVER)
            {
                this.LogInfo("Initiating reconnection of device");
                var resultReconnect = Interop.tobii_device_reconnect(Context);
                if (resultReconnect == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogInfo("Reconnect succeeded, retrying");
                    func.Invoke();
                }
                else
                {
                    this.LogInfo($"Reconnect failed, reason: {error}");
                }

            }
        }

        /// <summary>
        /// Body of the callback thread. It blocks in the native wait, dispatches pending callbacks
        /// and sleeps 1 ms per pass until the flag is cleared or the connection is lost.
        /// </summary>
        private void ProcessDevice()
        {
            var deviceContext = _context;
            // The native wait takes an array of contexts, so the single device handle is put in a
            // one-element array.
            var contexts = new nint[1] { deviceContext };

            this.LogInfo($"Starting event loop for device: {Uri?.OriginalString}");

            while (_processCallbacks)
            {
                Interop.tobii_wait_for_callbacks(contexts);
                // Checked again after the wait, so a Stop that arrives while the thread is blocked
                // does not process one more batch of callbacks.
                if (_processCallbacks)
                {
                    var result = Interop.tobii_device_process_callbacks(deviceContext);

                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        // A firmware upgrade or a lost connection ends the thread and sets State,
                        // but _processDeviceThread stays non-null, so a later Stop still joins and
                        // reports Stopped. Any other error is ignored and the loop goes on.
                        if (result == tobii_error_t.TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS)
                        {
                            this.LogInfo("Connection failed due to firmware update, stopping event loop");
                            State = DeviceState.FirmwareUpdate;
                            return;
                        }

                        if (result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                        {
                            this.LogInfo("Connection failed, stopping event loop");
                            State = DeviceState.Disconnected;
                            return;
                        }
                    }
                }

                Thread.Sleep(1);
            }
        }

        private void UpdateSupportedCapabilities()
        {
            // Queries every value of the native capability enum. Values that return an error, are
            // unsupported or have no mapping are skipped; only the unmapped ones are logged. For
            // example, a supported CALIBRATION_2D adds Calibration2D.
            foreach (tobii_capability_t tobiiCapability in Enum.GetValues(typeof(tobii_capability_t)))
            {
                tobii_error_t result = Interop.tobii_capability_supported(Context, tobiiCapability, out bool supported);

                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    continue;
                }

                if (!supported)
                {
                    continue;
                }

                var capability = InternalToExternalCapability(tobiiCapability);
                if (capability == CapabilityType.NotHandled)
                {
                    this.LogInfo($"Capability {tobiiCapability} is not handled");
                    continue;
                }

                _supportedCapabilities.Add(capability);
            }

            // Same pass for the internal capability enum, through the partner API, filling the
            // internal list instead.
            foreach (tobii_internal_capability_t tobiiCapability in Enum.GetValues(typeof(tobii_internal_capability_t)))
            {
                tobii_error_t result = PartnerInterop.tobii_internal_capability_supported(Context, tobiiCapability, out bool supported);

                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    continue;
                }

                if (!supported)
                {
                    continue;
                }

                var capability = InternalToExternalCapability(tobiiCapability);
                if (capability == CapabilityType.NotHandled)
                {
                    this.LogInfo($"Internal capability {tobiiCapability} is not handled");
                    continue;
                }

                _internalSupportedCapabilities.Add(capability);
            }
        }

        /// <summary>
        /// Translates public native capabilities. Any value not listed, including enum values added
        /// later, becomes NotHandled and is dropped by the caller.
        /// </summary>
        private CapabilityType InternalToExternalCapability(tobii_capability_t internalCapability)
        {
            switch (internalCapability)
            {

                // Public capabilities
                case tobii_capability_t.DISPLAY_AREA_WRITABLE:
                    return CapabilityType.DisplayAreaWritable;
                case tobii_capability_t.CALIBRATION_2D:
                    return CapabilityType.Calibration2D;
                case tobii_capability_t.CALIBRATION_3D:
                    return CapabilityType.Calibration3D;
                case tobii_capability_t.PERSISTENT_STORAGE:
                    return CapabilityType.PersistentStorage;
                case tobii_capability_t.CALIBRATION_PER_EYE:
                    return CapabilityType.CalibrationPerEye;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_3D_GAZE_COMBINED:
                    return CapabilityType.CompoundStreamWearable3DGazeCombined;
                case tobii_capability_t.FACE_TYPE:
                    return CapabilityType.FaceType;
                case tobii_capability_t.COMPOUND_STREAM_USER_POSITION_GUIDE_XY:
                    return CapabilityType.CompoundStreamUserPositionGuideXY;
                case tobii_capability_t.COMPOUND_STREAM_USER_POSITION_GUIDE_Z:
                    return CapabilityType.CompoundStreamUserPositionGuideZ;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_LIMITED_IMAGE:
                    return CapabilityType.CompoundStreamWearableLimitedImage;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_PUPIL_DIAMETER:
                    return CapabilityType.CompoundStreamWearablePupilDiameter;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_PUPIL_POSITION:
                    return CapabilityType.CompoundStreamWearablePupilPosition;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_EYE_OPENNESS:
                    return CapabilityType.CompoundStreamWearableEyeOpenness;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_3D_GAZE_PER_EYE:
                    return CapabilityType.CompoundStreamWearable3DGazePerEye;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_USER_POSITION_GUIDE_XY:
                    return CapabilityType.CompoundStreamWearableUserPositionGuideXY;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_TRACKING_IMPROVEMENTS:
                    return CapabilityType.CompoundStreamWearableTrackingImprovements;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_CONVERGENCE_DISTANCE:
                    return CapabilityType.CompoundStreamWearableConvergenceDistance;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_IMPROVE_USER_POSITION_HMD:
                    return CapabilityType.CompoundStreamWearableImproveUserPositionHMD;
                case tobii_capability_t.COMPOUND_STREAM_WEARABLE_INCREASE_EYE_RELIEF:
                    return CapabilityType.CompoundStreamWearableIncreaseEyeRelief;


                default:
                    return CapabilityType.NotHandled;
            }
        }

        /// <summary>
        /// Translates internal native capabilities. Unlisted values become NotHandled and are
        /// dropped by the caller.
        /// </summary>
        private CapabilityType InternalToExternalCapability(tobii_internal_capability_t internalCapability)
        {
            switch (internalCapability)
            {
                // Internal capabilities
                case tobii_internal_capability_t.EYEBALL_CENTER:
                    return CapabilityType.EyeballCenter;
                case tobii_internal_capability_t.DIAGNOSTIC_IMAGES_RETRIEVE:
                    return CapabilityType.DiagnosticImagesRetrieve;
                case tobii_internal_capability_t.REMOTE_WAKE:
                    return CapabilityType.RemoteWake;
                case tobii_internal_capability_t.POWER_SAVE:
                    return CapabilityType.PowerSave;
                case tobii_internal_capability_t.FACE_ID:
                    return CapabilityType.FaceId;
                case tobii_internal_capability_t.LOGS_RETRIEVE:
                    return CapabilityType.LogsRetrieve;
                case tobii_internal_capability_t.PRESENCE:
                    return CapabilityType.Presence;
                case tobii_internal_capability_t.FAULTS:
                    return CapabilityType.Faults;
                case tobii_internal_capability_t.WARNINGS:
                    return CapabilityType.Warnings;
                case tobii_internal_capability_t.AMBIENT_LIGHT_LEVEL:
                    return CapabilityType.AmbientLightLevel;
                default:
                    return CapabilityType.NotHandled;
            }
        }

        /// <summary>
        /// Same query, skip and map pattern as the capabilities, for public and then internal
        /// streams. It then adds three internal stream entries derived from capabilities. No native
        /// stream maps to FaceIdState, Presence or AmbientLightLevel, so these cannot be added
        /// twice.
        /// </summary>
        private void UpdateSupportedStreams()
        {
            foreach (tobii_stream_t tobiiStream in Enum.GetValues(typeof(tobii_stream_t)))
            {
                tobii_error_t result = Interop.tobii_stream_supported(Context, tobiiStream, out bool supported);

                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    continue;
                }

                if (!supported)
                {
                    continue;
                }

                var stream = InternalToExternalStream(tobiiStream);
                if (stream == StreamType.NotHandled)
                {
                    this.LogInfo($"Stream {tobiiStream} is ignored");
                    continue;
                }

                _supportedStreams.Add(stream);
            }

            foreach (tobii_internal_stream_t tobiiStream in Enum.GetValues(typeof(tobii_internal_stream_t)))
            {
                tobii_error_t result = PartnerInterop.tobii_internal_stream_supported(Context, tobiiStream, out bool supported);

                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    continue;
                }

                if (!supported)
                {
                    continue;
                }

                var stream = InternalToExternalStream(tobiiStream);
                if (stream == StreamType.NotHandled)
                {
                    this.LogInfo($"Stream {tobiiStream} is ignored");
                    continue;
                }

                _internalSupportedStreams.Add(stream);
            }

            // For example, a device whose internal capabilities include FACE_ID ends up with
            // FaceIdState in InternalSupportedStreams even though the native library reported no
            // such stream.
            if (this.SupportsCapability(CapabilityType.FaceId))
            {
                _internalSupportedStreams.Add(StreamType.FaceIdState);
            }

            if (this.SupportsCapability(CapabilityType.Presence))
            {
                _internalSupportedStreams.Add(StreamType.Presence);
            }

            if (this.SupportsCapability(CapabilityType.AmbientLightLevel))
            {
                _internalSupportedStreams.Add(StreamType.AmbientLightLevel);
            }
        }

        /// <summary>
        /// FaceIdState is only ever added when the FaceId capability is present, so a device
        /// without that capability keeps FaceIdContext null. The device passes itself into the
        /// context.
        /// </summary>
        private void InitFaceIdContext(IUserNameProvider userNameProvider)
        {
            if (this.SupportsStream(StreamType.FaceIdState))
            {
                FaceIdContext = new FaceIdContext(this, new FaceIdNativeMethods(), userNameProvider);
            }
        }

        /// <summary>
        /// Maps public native streams. Anything not listed returns NotHandled and is logged as
        /// ignored.
        /// </summary>
        private StreamType InternalToExternalStream(tobii_stream_t streamEngineStream)
        {
            switch (streamEngineStream)
            {
                case tobii_stream_t.GAZE_POINT:
                    return StreamType.GazePoint;
                case tobii_stream_t.GAZE_ORIGIN:
                    return StreamType.GazeOrigin;
                case tobii_stream_t.EYE_POSITION_NORMALIZED:
                    return StreamType.EyePositionNormalized;
                case tobii_stream_t.USER_PRESENCE:
                    return StreamType.UserPresence;
                case tobii_stream_t.HEAD_POSE:
                    return StreamType.HeadPose;
                case tobii_stream_t.GAZE_DATA:
                    return StreamType.GazeData;
                case tobii_stream_t.DIGITAL_SYNC_PORT:
                    return StreamType.DigitalSyncPort;
                case tobii_stream_t.DIAGNOSTICS_IMAGE:
                    return StreamType.DiagnosticsImage;
                case tobii_stream_t.USER_POSITION_GUIDE:
                    return StreamType.UserPositionGuide;
                case tobii_stream_t.WEARABLE_CONSUMER:
                    return StreamType.WearableConsumer;
                case tobii_stream_t.WEARABLE_ADVANCED:
                    return StreamType.WearableAdvanced;
                case tobii_stream_t.WEARABLE_FOVEATED_GAZE:
                    return StreamType.WearableFoveatedGaze;
                case tobii_stream_t.RESPONSIVE_GAZE_POINT:
                    return StreamType.ResponsiveGazePoint;
                default:
                    return StreamType.NotHandled;
            }
        }

        /// <summary>
        /// Maps internal native streams. Anything not listed returns NotHandled and is logged as
        /// ignored.
        /// </summary>
        private StreamType InternalToExternalStream(tobii_internal_stream_t streamEngineStream)
        {
            switch (streamEngineStream)
            {
                case tobii_internal_stream_t.IMAGE:
                    return StreamType.Image;
                case tobii_internal_stream_t.CLEAN_IR:
                    return StreamType.CleanIr;
                case tobii_internal_stream_t.CUSTOM_BINARY:
                    return StreamType.CustomBinary;
                case tobii_internal_stream_t.LOW_FREQ_HEAD_ROTATION:
                    return StreamType.LowFreqHeadRotation;
                case tobii_internal_stream_t.LOW_FREQ_HEAD_POSITION:
                    return StreamType.LowFreqHeadPosition;
                case tobii_internal_stream_t.MULTI_FACE:
                    return StreamType.MultiFace;
                case tobii_internal_stream_t.IMAGE_COLLECTION:
                    return StreamType.ImageCollection;
                case tobii_internal_stream_t.WEARABLE_LIMITED_IMAGE:
                    return StreamType.WearableLimitedImage;
                case tobii_internal_stream_t.SECONDARY_CAMERA_IMAGE:
                    return StreamType.SecondaryCameraImage;
                case tobii_internal_stream_t.DATA_COLLECTION:
                    return StreamType.DataCollection;
                case tobii_internal_stream_t.ENTRANCE_PUPIL_POSITION:
                    return StreamType.EntrancePupilPosition;
                case tobii_internal_stream_t.CAMERA_IMAGE:
                    return StreamType.CameraImage;
                case tobii_internal_stream_t.WEARABLE_DIAGNOSTICS_IMAGE:
                    return StreamType.WearableDiagnosticsImage;
                case tobii_internal_stream_t.WEARABLE_IMAGE:
                    return StreamType.WearableImage;
                default:
                    return StreamType.NotHandled;
            }
        }

        /// <summary>
        /// Fills DeviceInfo from the native device-info struct for the current handle. It runs
        /// during construction, before any capability query.
        /// </summary>
        private void GetDeviceInfo()
        {
            var resultInfo = Interop.tobii_get_device_info(Context, out tobii_device_info_t info);
            DeviceInfo = new DeviceInfo(info);
        }


        /// <summary>
        /// Stop disposes FaceIdContext only when a thread was running. The Dispose below covers a
        /// device that was never started, for which Stop returns early.
        /// </summary>
        public void Dispose()
        {
            Stop();
            FaceIdContext?.Dispose();
            FaceIdContext = null;
        }
    }
}
