/*
 * Gives each caller its own subscription object for a device data stream, while all callers of one
 * stream type share a single underlying singleton subscription. Subscribe creates that singleton
 * the first time a type is requested, then wraps it together with the caller's invoker. The
 * constructor builds a capability entry for every StreamType value by mapping each type to a
 * device availability stream, and GetCapability looks entries up from that map. Subscribe,
 * StreamsSubscribed and Dispose all take the same lock. GetCapability reads a dictionary that is
 * only written during construction.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight;
using Tobii.Tech.NETCommon.TrackingDevice.API.CombinedAdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.API.CustomStream;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling
{
    /// <summary>
    /// Enables stream subscription
    /// </summary>
    internal sealed class StreamManager : IStreamManager
    {
        /// <summary>
        /// One shared subscription per supported stream type. Each field stays null until the first
        /// Subscribe call for its type, and every later Subscribe call for that type reuses it.
        /// </summary>
        private UserPresenceSingletonSubscription _userPresenceSingletonSubscription;
        private PresenceSingletonSubscription _presenceSingletonSubscription;
        private FaceIdStateSingletonSubscription _faceIdStateSingletonSubscription;
        private HeadPoseSingletonSubscription _headPoseSingletonSubscription;
        private LowFreqHeadRotationSingletonSubscription _lowFreqHeadRotationSingletonSubscription;
        private LowFreqHeadPositionSingletonSubscription _lowFreqHeadPositionSingletonSubscription;
        private MultiFaceSingletonSubscription _multiFaceSingletonSubscription;
        private AmbientLightLevelSingletonSubscription _ambientLightLevelSingletonSubscription;
        private GazeDataSingletonSubscription _gazeDataSingletonSubscription;
        private UserPositionGuideSingletonSubscription _userPositionGuideSingletonSubscription;
        private PeekerSingletonSubscription _peekerSingletonSubscription;
        private AdvancedGazeSingletonSubscription _advancedGazeSingletonSubscription;
        private CombinedAdvancedGazeSingletonSubscription _combinedAdvancedGazeSingletonSubscription;
        private FilteredCombinedAdvancedGazeSingletonSubscription _filteredCombinedAdvancedGazeSingletonSubscription;
        private SecondaryCameraImageSingletonSubscription _secondaryCameraImageSingletonSubscription;

        /// <summary>
        /// Guards creating, reading and disposing the singleton fields, so two threads subscribing
        /// to the same type at once cannot both create a singleton.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// These dependencies are kept only to pass to singletons when they are created: the timer
        /// factory goes only to the Peeker singleton, and the devices object only to the
        /// AdvancedGaze singleton.
        /// </summary>
        private readonly ITimerFactory _timerFactory;
        private readonly IDeviceStreams _deviceStreams;
        private readonly ILowPowerSensorStreams _lowPowerSensorStreams;
        private readonly IDevices _devices;

        /// <summary>
        /// Filled in the constructor with one entry per StreamType value and only read after that.
        /// </summary>
        private readonly IDictionary<StreamType, StreamCapability> _streamCapabilities =
            new Dictionary<StreamType, StreamCapability>();

        /// <summary>
        /// Constructs stream manager.
        /// </summary>
        public StreamManager(IDeviceStreams deviceStreams, ILowPowerSensorStreams lowPowerSensorStreams,
            IDevices devices, ITimerFactory timerFactory)
        {
            _timerFactory = timerFactory;
            _deviceStreams = deviceStreams;
            _lowPowerSensorStreams = lowPowerSensorStreams;
            _devices = devices;

            // Runs after the fields are assigned, because ToAvailabilityStream reads
            // _deviceStreams to build each capability.
            InitStreamCapabilities();
        }

        /// <summary>
        /// Subscribe to a given stream.
        /// </summary>
        /// <param name="streamType">Stream type.</param>
        /// <param name="invoker">Invoker with event's dispatcher.</param>
        /// <param name="streamSettings">Stream settings necessary to some stream types. See <see cref="IStreamSettings"/>.</param>
        /// <returns>Subscription.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Gets thrown when subscribing to unsupported stream type.</exception>
        public IStreamSubscription Subscribe(StreamType streamType, IInvoker invoker = null, IStreamSettings streamSettings = null)
        {
            // Each supported case returns from inside the lock, so this variable is still null
            // when control reaches the check after the switch.
            IStreamSubscription subscription = null;

            lock (_lock)
            {
                // Each case follows the same two steps: create the type's singleton on first
                // request, then return a new subscription that wraps it with this caller's
                // invoker. For example, two UserPresence calls return two separate
                // UserPresenceSubscription objects that share one
                // UserPresenceSingletonSubscription.
                switch (streamType)
                {
                    case StreamType.UserPresence:
                        if (_userPresenceSingletonSubscription == null)
                        {
                            // The UserPresence, Presence, MultiFace and AmbientLightLevel
                            // singletons also receive the low-power sensor streams; the other
                            // singletons do not.
                            _userPresenceSingletonSubscription =
                                new UserPresenceSingletonSubscription(_deviceStreams, _lowPowerSensorStreams);
                        }
                        return new UserPresenceSubscription(_userPresenceSingletonSubscription, invoker);

                    case StreamType.Presence:
                        {
                            if (_presenceSingletonSubscription == null)
                            {
                                _presenceSingletonSubscription =
                                    new PresenceSingletonSubscription(_deviceStreams, _lowPowerSensorStreams);
                            }
                            return new PresenceSubscription(_presenceSingletonSubscription, invoker);
                        }

                    case StreamType.FaceIdState:
                        if (_faceIdStateSingletonSubscription == null)
                        {
                            _faceIdStateSingletonSubscription = new FaceIdStateSingletonSubscription(_deviceStreams);
                        }
                        return new FaceIdStateSubscription(_faceIdStateSingletonSubscription, invoker);

                    case StreamType.HeadPose:
                        if (_headPoseSingletonSubscription == null)
                        {
                            _headPoseSingletonSubscription = new HeadPoseSingletonSubscription(_deviceStreams);
                        }
                        return new HeadPoseSubscription(_headPoseSingletonSubscription, invoker);

                    case StreamType.LowFreqHeadRotation:
                        if (_lowFreqHeadRotationSingletonSubscription == null)
                        {
                            _lowFreqHeadRotationSingletonSubscription = new LowFreqHeadRotationSingletonSubscription(_deviceStreams);
                        }
                        return new LowFreqHeadRotationSubscription(_lowFreqHeadRotationSingletonSubscription, invoker);

                    case StreamType.LowFreqHeadPosition:
                        if (_lowFreqHeadPositionSingletonSubscription == null)
                        {
                            _lowFreqHeadPositionSingletonSubscription = new LowFreqHeadPositionSingletonSubscription(_deviceStreams);
                        }
                        return new LowFreqHeadPositionSubscription(_lowFreqHeadPositionSingletonSubscription, invoker);

                    case StreamType.MultiFace:
                        if (_multiFaceSingletonSubscription == null)
                        {
                            _multiFaceSingletonSubscription = new MultiFaceSingletonSubscription(_deviceStreams, _lowPowerSensorStreams);
                        }
                        return new MultiFaceSubscription(_multiFaceSingletonSubscription, invoker);

                    case StreamType.Peeker:
                        if (_peekerSingletonSubscription == null)
                        {
                            // streamSettings is used only when the Peeker singleton is first
                            // created. Settings passed with later Peeker subscriptions are not
                            // forwarded to the existing singleton. This singleton also receives
                            // this manager and the timer factory.
                            _peekerSingletonSubscription =
                                new PeekerSingletonSubscription(_deviceStreams, streamSettings, this, _timerFactory);
                        }
                        return new PeekerSubscription(_peekerSingletonSubscription, invoker);

                    case StreamType.AmbientLightLevel:
                        if (_ambientLightLevelSingletonSubscription == null)
                        {
                            _ambientLightLevelSingletonSubscription = new AmbientLightLevelSingletonSubscription(_deviceStreams, _lowPowerSensorStreams);
                        }
                        return new AmbientLightLevelSubscription(_ambientLightLevelSingletonSubscription, invoker);

                    case StreamType.GazeData:
                        if (_gazeDataSingletonSubscription == null)
                        {
                            _gazeDataSingletonSubscription = new GazeDataSingletonSubscription(_deviceStreams);
                        }
                        return new GazeDataSubscription(_gazeDataSingletonSubscription, invoker);

                    case StreamType.AdvancedGaze:
                        if (_advancedGazeSingletonSubscription == null)
                        {
                            // The AdvancedGaze, CombinedAdvancedGaze and
                            // FilteredCombinedAdvancedGaze singletons are given this manager
                            // itself. A C# lock is re-entrant for the thread that owns it, so a
                            // call back into Subscribe on the same thread during their
                            // construction would re-enter the lock rather than block.
                            _advancedGazeSingletonSubscription =
                                new AdvancedGazeSingletonSubscription(_deviceStreams, _devices, this);
                        }
                        return new AdvancedGazeSubscription(_advancedGazeSingletonSubscription, invoker);

                    case StreamType.CombinedAdvancedGaze:
                        if (_combinedAdvancedGazeSingletonSubscription == null)
                        {
                            _combinedAdvancedGazeSingletonSubscription =
                                new CombinedAdvancedGazeSingletonSubscription(_deviceStreams, this);
                        }
                        return new CombinedAdvancedGazeSubscription(_combinedAdvancedGazeSingletonSubscription, invoker);

                    case StreamType.FilteredCombinedAdvancedGaze:
                        if (_filteredCombinedAdvancedGazeSingletonSubscription == null)
                        {
                            _filteredCombinedAdvancedGazeSingletonSubscription =
                                new FilteredCombinedAdvancedGazeSingletonSubscription(_deviceStreams, this);
                        }
                        return new FilteredCombinedAdvancedGazeSubscription(_filteredCombinedAdvancedGazeSingletonSubscription, invoker);

                    case StreamType.UserPositionGuide:
                        if (_userPositionGuideSingletonSubscription == null)
                        {
                            _userPositionGuideSingletonSubscription =
                                new UserPositionGuideSingletonSubscription(_deviceStreams);
                        }
                        return new UserPositionGuideSubscription(_userPositionGuideSingletonSubscription, invoker);

                    case StreamType.SecondaryCameraImage:
                        if (_secondaryCameraImageSingletonSubscription == null)
                        {
                            _secondaryCameraImageSingletonSubscription =
                                new SecondaryCameraImageSingletonSubscription(_deviceStreams);
                        }
                        return new SecondaryCameraImageSubscription(_secondaryCameraImageSingletonSubscription, invoker);
                }
            }

            // Reached only for stream types with no case in the switch, such as FacialLandmarks or
            // Wearable. The exception is thrown after the lock has been released.
            if (subscription == null)
            {
                throw new ArgumentOutOfRangeException($"Subscription on stream type {streamType} is not supported.");
            }
            return subscription;
        }

        /// <summary>
        /// Gets capability for given stream.
        /// </summary>
        /// <param name="streamType">Stream type.</param>
        /// <returns>Capability for given stream.</returns>
        public IStreamCapability GetCapability(StreamType streamType)
        {
            // Every defined StreamType value has an entry from construction onward, so this lookup
            // throws KeyNotFoundException only for a value outside the enum, such as a cast
            // integer. A capability can still hold a null availability stream for a type that
            // ToAvailabilityStream does not map.
            return _streamCapabilities[streamType];
        }

        public void Dispose()
        {
            // Only singletons that were created are disposed; the null-conditional calls skip the
            // rest. Subscription objects already returned to callers are not referenced here.
            lock (_lock)
            {
                _userPresenceSingletonSubscription?.Dispose();
                _presenceSingletonSubscription?.Dispose();
                _faceIdStateSingletonSubscription?.Dispose();
                _headPoseSingletonSubscription?.Dispose();
                _lowFreqHeadRotationSingletonSubscription?.Dispose();
                _lowFreqHeadPositionSingletonSubscription?.Dispose();
                _multiFaceSingletonSubscription?.Dispose();
                _peekerSingletonSubscription?.Dispose();
                _ambientLightLevelSingletonSubscription?.Dispose();
                _gazeDataSingletonSubscription?.Dispose();
                _advancedGazeSingletonSubscription?.Dispose();
                _combinedAdvancedGazeSingletonSubscription?.Dispose();
                _filteredCombinedAdvancedGazeSingletonSubscription?.Dispose();
                _userPositionGuideSingletonSubscription?.Dispose();
                _secondaryCameraImageSingletonSubscription?.Dispose();
            }
        }

        /// <summary>
        /// Reports, for each stream type whose singleton exists, that singleton's Count.
        /// </summary>
        public Dictionary<StreamType, int> StreamsSubscribed()
        {
            lock (_lock)
            {
                // A new dictionary is built on each call, so callers get a snapshot taken under
                // the lock that later subscriptions do not change. A type that was never
                // subscribed has no key at all, rather than an entry of zero.
                var streamsSubscribed = new Dictionary<StreamType, int>();

                if (_userPresenceSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.UserPresence] = _userPresenceSingletonSubscription.Count;
                }
                if (_presenceSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.Presence] = _presenceSingletonSubscription.Count;
                }

                if (_faceIdStateSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.FaceIdState] = _faceIdStateSingletonSubscription.Count;
                }

                if (_headPoseSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.HeadPose] = _headPoseSingletonSubscription.Count;
                }

                if (_lowFreqHeadRotationSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.LowFreqHeadRotation] = _lowFreqHeadRotationSingletonSubscription.Count;
                }

                if (_lowFreqHeadPositionSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.LowFreqHeadPosition] = _lowFreqHeadPositionSingletonSubscription.Count;
                }

                if (_multiFaceSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.MultiFace] = _multiFaceSingletonSubscription.Count;
                }

                if (_peekerSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.Peeker] = _peekerSingletonSubscription.Count;
                }

                if (_ambientLightLevelSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.AmbientLightLevel] = _ambientLightLevelSingletonSubscription.Count;
                }

                if (_gazeDataSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.GazeData] = _gazeDataSingletonSubscription.Count;
                }

                if (_advancedGazeSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.AdvancedGaze] = _advancedGazeSingletonSubscription.Count;
                }

                if (_combinedAdvancedGazeSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.CombinedAdvancedGaze] = _combinedAdvancedGazeSingletonSubscription.Count;
                }

                if (_filteredCombinedAdvancedGazeSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.FilteredCombinedAdvancedGaze] =
                        _filteredCombinedAdvancedGazeSingletonSubscription.Count;
                }

                if (_userPositionGuideSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.UserPositionGuide] = _userPositionGuideSingletonSubscription.Count;
                }

                if (_secondaryCameraImageSingletonSubscription != null)
                {
                    streamsSubscribed[StreamType.SecondaryCameraImage] = _secondaryCameraImageSingletonSubscription.Count;
                }

                return streamsSubscribed;
            }
        }

    private void InitStreamCapabilities()
        {
            // Enum.GetValues returns every defined value, so every StreamType, including
            // unsupported types and NotHandled, gets a capability entry.
            foreach (var v in Enum.GetValues(typeof(StreamType)))
            {
                var streamType = (StreamType)v;
                var streamAvailability = ToAvailabilityStream(streamType);
                // The readiness stream is the same object as the availability stream when that
                // object also implements IReadinessStream; otherwise it is null. For unmapped
                // types both are null.
                var capability = new StreamCapability(streamType, streamAvailability, streamAvailability as IReadinessStream);
                _streamCapabilities.Add(streamType, capability);
            }
        }

        private IAvailabilityStream ToAvailabilityStream(StreamType streamType)
        {
            // Peeker shares the MultiFace stream, and all three advanced gaze variants share the
            // Gaze stream, so their capabilities report the availability of those underlying
            // streams. FacialLandmarks is mapped here even though Subscribe has no case for it.
            switch (streamType)
            {
                case StreamType.UserPresence:
                    return _deviceStreams.UserPresence;
                case StreamType.Presence:
                    return _deviceStreams.Presence;
                case StreamType.HeadPose:
                    return _deviceStreams.HeadPose;
                case StreamType.GazeData:
                    return _deviceStreams.Gaze;
                case StreamType.UserPositionGuide:
                    return _deviceStreams.UserPositionGuide;
                case StreamType.FaceIdState:
                    return _deviceStreams.FaceIdState;
                case StreamType.LowFreqHeadRotation:
                    return _deviceStreams.LowFreqHeadRotation;
                case StreamType.LowFreqHeadPosition:
                    return _deviceStreams.LowFreqHeadPosition;
                case StreamType.SecondaryCameraImage:
                    return _deviceStreams.SecondaryCameraImage;
                case StreamType.MultiFace:
                    return _deviceStreams.MultiFace;
                case StreamType.AmbientLightLevel:
                    return _deviceStreams.AmbientLightLevel;
                case StreamType.FacialLandmarks:
                    return _deviceStreams.FacialLandmarks3d;
                case StreamType.Peeker:
                    return _deviceStreams.MultiFace;
                case StreamType.AdvancedGaze:
                    return _deviceStreams.Gaze;
                case StreamType.CombinedAdvancedGaze:
                    return _deviceStreams.Gaze;
                case StreamType.FilteredCombinedAdvancedGaze:
                    return _deviceStreams.Gaze;
                case StreamType.Wearable:
                case StreamType.DigitalSyncPort:
                case StreamType.DiagnosticsImage:
                case StreamType.Image:
                case StreamType.CleanIr:
                case StreamType.CustomBinary:
                case StreamType.ImageCollection:
                case StreamType.WearableLimitedImage:
                case StreamType.DataCollection:
                case StreamType.EntrancePupilPosition:
                case StreamType.CameraImage:
                case StreamType.WearableDiagnosticsImage:
                case StreamType.WearableImage:
                    // These types leave the switch and fall through to the log line below. This
                    // method runs from the constructor, so each such type is logged once for every
                    // StreamManager created.
                    break;
                case StreamType.NotHandled:
                    // NotHandled returns null without logging, unlike the types listed above.
                    return null;
            }
            // Also reached by any enum value that has no case in this switch.
            this.LogInfo($"Unsupported stream type: {streamType}");
            return null;
        }
    }
}
