/*
 * Merges head tracking samples from device streams into one stored pose and republishes it as
 * three events: the full pose, a position view and a rotation view. Adding the first handler to an
 * event subscribes to a stream chosen from the device capabilities, preferring a low-frequency
 * position or rotation stream and otherwise using the combined head pose stream. Every sample goes
 * through the private HeadPoseData setter, which stores it under a lock and then raises all three
 * events from a cloned read. Low-frequency position and rotation arrive separately and are merged
 * half by half into the stored pose. Removing handlers disposes the stream subscriptions once no
 * remaining event needs them, and HeadPoseType then returns to None.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using ConstraintAttributes = Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.HeadPose;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadRotation;
using HeadPoseData = Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose.HeadPoseData;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    /// <summary>
    /// Stream subscriptions are created lazily when handlers are added. Each start method first
    /// checks the subscription fields, so adding more handlers never opens a second subscription to
    /// the same stream.
    /// </summary>
    public class HeadPoseAggregator : IHeadPoseAggregator
    {
        private readonly IStreamManager _streamManager;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        /// <summary>
        /// Guards the subscription fields, HeadPoseType and the handler lists while handlers are
        /// added or removed.
        /// </summary>
        private readonly object _aggregatorLock = new object();
        /// <summary>
        /// Guards only the stored pose. It is held just long enough to store and read the pose, not
        /// while the events are raised.
        /// </summary>
        private readonly object _headPoseDataLock = new object();
        /// <summary>
        /// Taken only by the two low-frequency handlers. The combined stream's handler replaces the
        /// whole pose and does not take it.
        /// </summary>
        private readonly object _lowFrequencyUpdateLock = new object();

        /// <summary>
        /// Set by whichever start method ran last. It is None before any stream starts and after a
        /// full teardown.
        /// </summary>
        public HeadPoseType HeadPoseType { get; private set; }

        private ILowFreqHeadPositionSubscription _lowFrequencyHeadPositionSubscription;
        private ILowFreqHeadRotationSubscription _lowFrequencyHeadRotationSubscription;
        private IHeadPoseSubscription _headPoseSubscription;

        /// <summary>
        /// Starts as an all-invalid pose from the constructor, so the getter's Clone call always
        /// has a value to work on.
        /// </summary>
        private HeadPoseData _headPoseData;
        private event EventHandler<HeadPoseData> HeadPoseInternalEvent;
        /// <summary>
        /// The custom accessors send handlers through AddSubscriber and RemoveSubscriber, so stream
        /// lifetime follows the handlers. A full-pose handler starts both the position and the
        /// rotation side.
        /// </summary>
        public event EventHandler<HeadPoseData> HeadPose
        {
            add
            {
                AddSubscriber(ref HeadPoseInternalEvent, value);
            }

            remove
            {
                RemoveSubscriber(ref HeadPoseInternalEvent, value);
            }
        }

        private event EventHandler<AggregatedHeadPosition> HeadPositionInternalEvent;
        /// <summary>
        /// Adding a handler here starts only the position side.
        /// </summary>
        public event EventHandler<AggregatedHeadPosition> HeadPosition
        {
            add
            {
                AddSubscriber(ref HeadPositionInternalEvent, value);
            }

            remove
            {
                RemoveSubscriber(ref HeadPositionInternalEvent, value);
            }
        }

        private event EventHandler<AggregatedHeadRotation> HeadRotationInternalEvent;
        /// <summary>
        /// Adding a handler here starts only the rotation side.
        /// </summary>
        public event EventHandler<AggregatedHeadRotation> HeadRotation
        {
            add
            {
                AddSubscriber(ref HeadRotationInternalEvent, value);
            }

            remove
            {
                RemoveSubscriber(ref HeadRotationInternalEvent, value);
            }
        }

        /// <summary>
        /// Every read calls Clone on the stored pose while holding the pose lock.
        /// </summary>
        public HeadPoseData HeadPoseData
        {
            get
            {
                lock (_headPoseDataLock)
                {
                    return _headPoseData.Clone();
                }
            }

            private set
            {
                HeadPoseData headPoseData;
                // The setter reads back through the getter, so the events receive the cloned
                // result rather than the stored field.
                lock (_headPoseDataLock)
                {
                    _headPoseData = value;
                    headPoseData = HeadPoseData;
                }

                // The null-conditional skips any event that has no handlers, so the projected
                // position and rotation objects are built only when someone listens.
                HeadPoseInternalEvent?.BeginInvokeForAllDelegates(this, headPoseData);

                // Position counts as present only when PositionValidity is Valid. The single
                // Timestamp value fills both the timestamp and engine timestamp arguments.
                HeadPositionInternalEvent?.BeginInvokeForAllDelegates(this, new AggregatedHeadPosition(headPoseData.PositionValidity == Validity.Valid, headPoseData.Position, headPoseData.Timestamp.Value, headPoseData.Timestamp.Value));
                // Rotation passes on the per-axis validity instead of reducing it to one flag.
                HeadRotationInternalEvent?.BeginInvokeForAllDelegates(this, new AggregatedHeadRotation(headPoseData.RotationValidity, headPoseData.Rotation, headPoseData.Timestamp.Value, headPoseData.Timestamp.Value));
            }
        }

        public HeadPoseAggregator(IStreamManager streamManager, ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
        {
            // Throws NullReferenceException carrying the parameter name when either dependency is
            // null.
            _streamManager = streamManager ?? throw new NullReferenceException(nameof(streamManager));
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider ?? throw new NullReferenceException(nameof(trackingDeviceCapabilityProvider));

            // The initial pose has invalid position, all rotation axes invalid, the same NaN
            // vector for both halves and timestamp 0.
            var headRotationValidity = HeadRotationValidity.InvalidXyz;
            var vector3 = new Vector3(double.NaN, double.NaN, double.NaN);
            _headPoseData = new HeadPoseData()
            {
                PositionValidity = Validity.Invalid, Position = vector3,
                RotationValidity = headRotationValidity, Rotation = vector3,
                Timestamp = new Timestamp() { Value = 0 }
            };
            // The constructor starts no stream; the first event subscription does that.
            HeadPoseType = HeadPoseType.None;
        }

        /// <summary>
        /// A full-pose handler needs both halves, so both start calls run under the lock before the
        /// handler is attached.
        /// </summary>
        private void AddSubscriber(ref EventHandler<HeadPoseData> eventHandler, EventHandler<HeadPoseData> subscriber)
        {
            lock (_aggregatorLock)
            {
                StartHeadPositionUnsafe();
                StartHeadRotationUnsafe();
                eventHandler += subscriber;
            }
        }

        /// <summary>
        /// Position-only variant; the rotation stream is left as it is.
        /// </summary>
        private void AddSubscriber(ref EventHandler<AggregatedHeadPosition> eventHandler, EventHandler<AggregatedHeadPosition> subscriber)
        {
            lock (_aggregatorLock)
            {
                StartHeadPositionUnsafe();
                eventHandler += subscriber;
            }
        }

        /// <summary>
        /// Rotation-only variant; the position stream is left as it is.
        /// </summary>
        private void AddSubscriber(ref EventHandler<AggregatedHeadRotation> eventHandler, EventHandler<AggregatedHeadRotation> subscriber)
        {
            lock (_aggregatorLock)
            {
                StartHeadRotationUnsafe();
                eventHandler += subscriber;
            }
        }

        /// <summary>
        /// Shared by all three events. The handler is always removed first, and streams are then
        /// stopped only where no remaining handler depends on them.
        /// </summary>
        private void RemoveSubscriber<T>(ref EventHandler<T> eventHandler, EventHandler<T> unsubscriber)
        {
            // Returns early when nothing has been started, which includes the case where no
            // supported stream was found. The handler is still removed from the event first.
            if (HeadPoseType == HeadPoseType.None)
            {
                lock (_aggregatorLock)
                {
                    eventHandler -= unsubscriber;
                }
                return;
            }

            lock (_aggregatorLock)
            {
                eventHandler -= unsubscriber;
                // Any full-pose handler still needs both halves, so nothing is stopped while one
                // is attached.
                if (HeadPoseInternalEvent != null)
                {
                    return;
                }

                // Teardown depends on the mode recorded by the last start call.
                switch (HeadPoseType)
                {
                    case HeadPoseType.Regular:
                        // The combined stream feeds both the position and the rotation events, so
                        // it stays until neither has handlers. The low-frequency stop calls also
                        // release any low-frequency subscription opened alongside it.
                        if (HeadPositionInternalEvent == null && HeadRotationInternalEvent == null)
                        {
                            if (_headPoseSubscription != null)
                            {
                                _headPoseSubscription.Data -= OnHeadPosition;
                                _headPoseSubscription.Dispose();
                                _headPoseSubscription = null;
                            }
                            StopLowFrequencyHeadPositionUnsafe();
                            StopLowFrequencyHeadRotationUnsafe();
                            HeadPoseType = HeadPoseType.None;
                            this.LogDebug("Stopped head pose aggregator.");
                        }
                        break;
                    // Each low-frequency stream is independent, so each one stops as soon as its
                    // own event has no handlers.
                    case HeadPoseType.LowFrequency:
                        if (HeadPositionInternalEvent == null)
                        {
                            StopLowFrequencyHeadPositionUnsafe();
                            this.LogDebug("Stopped head position aggregator.");
                        }
                        
                        if (HeadRotationInternalEvent == null)
                        {
                            StopLowFrequencyHeadRotationUnsafe();
                            this.LogDebug("Stopped head rotation aggregator.");
                        }
                        break;
                    default:
                        // Any other mode value throws.
                        throw new ArgumentOutOfRangeException();
                }

                // HeadPoseType goes back to None only after both low-frequency subscriptions are
                // gone. For example, removing the last position handler while a rotation handler
                // remains disposes the position subscription and keeps LowFrequency.
                if (HeadPoseType == HeadPoseType.LowFrequency && _lowFrequencyHeadPositionSubscription == null && _lowFrequencyHeadRotationSubscription == null)
                {
                    HeadPoseType = HeadPoseType.None;
                }
            }
        }

        /// <summary>
        /// Unhooks the handler before disposing and then clears the field, so a later start creates
        /// a fresh subscription. It does nothing when no subscription is open.
        /// </summary>
        private void StopLowFrequencyHeadPositionUnsafe()
        {
            if (_lowFrequencyHeadPositionSubscription != null)
            {
                _lowFrequencyHeadPositionSubscription.Data -= OnLowFrequencyHeadPosition;
                _lowFrequencyHeadPositionSubscription.Dispose();
                _lowFrequencyHeadPositionSubscription = null;
            }
        }

        /// <summary>
        /// Same unhook, dispose and clear pattern for the rotation stream.
        /// </summary>
        private void StopLowFrequencyHeadRotationUnsafe()
        {
            if (_lowFrequencyHeadRotationSubscription != null)
            {
                _lowFrequencyHeadRotationSubscription.Data -= OnLowFrequencyHeadRotation;
                _lowFrequencyHeadRotationSubscription.Dispose();
                _lowFrequencyHeadRotationSubscription = null;
            }
        }

        /// <summary>
        /// Wrapper that takes the lock. The Unsafe variants assume the caller already holds
        /// _aggregatorLock.
        /// </summary>
        private void StartHeadPosition()
        {
            lock (_aggregatorLock)
            {
                StartHeadPositionUnsafe();
            }
        }

        /// <summary>
        /// The low-frequency position capability is checked first, so it wins over the combined
        /// stream when both are offered.
        /// </summary>
        private void StartHeadPositionUnsafe()
        {
            // An open combined subscription also counts as running position, because it carries
            // both halves.
            if (_lowFrequencyHeadPositionSubscription != null || _headPoseSubscription != null)
            {
                return;
            }

            this.LogDebug("Starting head position aggregator");
            if (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.LowFrequencyHeadPosition))
            {
                if (_lowFrequencyHeadPositionSubscription == null)
                {
                    _lowFrequencyHeadPositionSubscription =
                        _streamManager.Subscribe(StreamType.LowFreqHeadPosition, null, null) as ILowFreqHeadPositionSubscription;
                    _lowFrequencyHeadPositionSubscription.Data += OnLowFrequencyHeadPosition;
                }

                // HeadPoseType is set even when the subscription already existed, so the mode
                // always reflects this latest start.
                HeadPoseType = HeadPoseType.LowFrequency;
            }
            else if (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.HeadPosition))
            {
                if (_headPoseSubscription == null)
                {
                    _headPoseSubscription =
                        _streamManager.Subscribe(StreamType.HeadPose, null, null) as IHeadPoseSubscription;
                    _headPoseSubscription.Data += OnHeadPosition;
                }

                HeadPoseType = HeadPoseType.Regular;
            }
            else
            {
                // With neither capability, nothing is subscribed and HeadPoseType keeps its
                // previous value. The caller still attaches the handler afterwards.
                this.LogError($"Error, no supported stream ({ConstraintAttributes.DeviceCapability.HeadPosition} or {ConstraintAttributes.DeviceCapability.LowFrequencyHeadPosition}) available.");
            }
        }

        /// <summary>
        /// Wrapper that takes the lock, as StartHeadPosition does.
        /// </summary>
        private void StartHeadRotation()
        {
            lock (_aggregatorLock)
            {
                StartHeadRotationUnsafe();
            }
        }

        /// <summary>
        /// Mirrors the position start but checks the low-frequency rotation flag first. The
        /// fallback checks the HeadPosition flag, which gates the combined stream in both methods.
        /// </summary>
        private void StartHeadRotationUnsafe()
        {
            if (_lowFrequencyHeadRotationSubscription != null || _headPoseSubscription != null)
            {
                return;
            }

            this.LogDebug("Starting head rotation aggregator");
            if (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.LowFrequencyHeadRotation))
            {
                if (_lowFrequencyHeadRotationSubscription == null)
                {
                    _lowFrequencyHeadRotationSubscription =
                        _streamManager.Subscribe(StreamType.LowFreqHeadRotation, null, null) as ILowFreqHeadRotationSubscription;
                    _lowFrequencyHeadRotationSubscription.Data += OnLowFrequencyHeadRotation;
                }

                HeadPoseType = HeadPoseType.LowFrequency;
            }
            else if (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.HeadPosition))
            {
                if (_headPoseSubscription == null)
                {
                    _headPoseSubscription =
                        _streamManager.Subscribe(StreamType.HeadPose, null, null) as IHeadPoseSubscription;
                    _headPoseSubscription.Data += OnHeadPosition;
                }

                HeadPoseType = HeadPoseType.Regular;
            }
            else
            {
                this.LogError($"Error, no supported stream ({ConstraintAttributes.DeviceCapability.HeadPosition} or {ConstraintAttributes.DeviceCapability.LowFrequencyHeadRotation}) available.");
            }
        }

        private void OnLowFrequencyHeadPosition(object sender, LowFreqHeadPositionData lowFreqHeadPositionData)
        {
            // Takes a snapshot of the current pose so the rotation half is kept while only the
            // position half is replaced. Read and write happen under one update lock, so a
            // rotation update cannot land in between.
            lock (_lowFrequencyUpdateLock)
            {
                var headPoseData = HeadPoseData;
            
                // The timestamp comes from this position sample, so the stored pose carries the
                // time of whichever half updated last.
                HeadPoseData = new HeadPoseData()
                {
                    PositionValidity = lowFreqHeadPositionData.Validity,
                    Position = lowFreqHeadPositionData.Position,

                    RotationValidity = headPoseData.RotationValidity,
                    Rotation = headPoseData.Rotation,

                    Timestamp = lowFreqHeadPositionData.Timestamp
                };
            }
        }

        private void OnLowFrequencyHeadRotation(object sender, LowFreqHeadRotationData lowFreqHeadRotationData)
        {
            // An axis is valid only when the whole sample is Valid and that axis is not NaN. For
            // example, a Valid sample with Rotation (0.1, NaN, 0.3) gives Valid, Invalid, Valid.
            var headRotationValidity = new HeadRotationValidity(
                lowFreqHeadRotationData.Validity == Validity.Valid && !double.IsNaN(lowFreqHeadRotationData.Rotation.X) ? Validity.Valid : Validity.Invalid,
                lowFreqHeadRotationData.Validity == Validity.Valid && !double.IsNaN(lowFreqHeadRotationData.Rotation.Y) ? Validity.Valid : Validity.Invalid,
                lowFreqHeadRotationData.Validity == Validity.Valid && !double.IsNaN(lowFreqHeadRotationData.Rotation.Z) ? Validity.Valid : Validity.Invalid);

            // The per-axis validity is computed before the lock is taken. Only the read and
            // replacement of the pose happen under it.
            lock (_lowFrequencyUpdateLock)
            {
                var headPoseData = HeadPoseData;

                HeadPoseData = new HeadPoseData()
                {
                    PositionValidity = headPoseData.PositionValidity,
                    Position = headPoseData.Position,

                    RotationValidity = headRotationValidity,
                    Rotation = lowFreqHeadRotationData.Rotation,

                    Timestamp = lowFreqHeadRotationData.Timestamp
                };
            }
        }

        /// <summary>
        /// The combined stream delivers a full pose, so it replaces the stored pose outright
        /// without the update lock.
        /// </summary>
        private void OnHeadPosition(object sender, HeadPoseData headPoseData)
        {
            HeadPoseData = headPoseData;
        }
    }

    /// <summary>
    /// Immutable position view that the HeadPoseData setter builds for each update.
    /// </summary>
    public class AggregatedHeadPosition
    {
        public AggregatedHeadPosition(bool hasHeadPosition, Vector3 headPosition, double timestamp, double engineTimestamp)
        {
            HasHeadPosition = hasHeadPosition;
            HeadPosition = headPosition;
            Timestamp = timestamp;
            EngineTimestamp = engineTimestamp;
        }

        public double Timestamp { get; }
        public double EngineTimestamp { get; }
        public bool HasHeadPosition { get; }
        public Vector3 HeadPosition { get; }

        /// <summary>
        /// Shared sentinel with no position, a zero vector and NaN timestamps.
        /// </summary>
        public static readonly AggregatedHeadPosition Invalid = new AggregatedHeadPosition(false, Vector3.Zero, double.NaN, double.NaN);
    }

    /// <summary>
    /// Immutable rotation view that keeps per-axis validity alongside the rotation vector.
    /// </summary>
    public class AggregatedHeadRotation
    {
        public AggregatedHeadRotation(HeadRotationValidity headRotationValidity, Vector3 headRotation, double timestamp, double engineTimestamp)
        {
            HeadRotationValidity = headRotationValidity;
            HeadRotation = headRotation;
            Timestamp = timestamp;
            EngineTimestamp = engineTimestamp;
        }

        public double Timestamp { get; }
        public double EngineTimestamp { get; }
        public HeadRotationValidity HeadRotationValidity { get; }
        public Vector3 HeadRotation { get; }

        public override string ToString()
        {
            // Leaves EngineTimestamp out of the text.
            return $"AggregatedHeadRotation{{Validity: {HeadRotationValidity}, Rotation: {HeadRotation}, Timestamp: {Timestamp}}}";
        }

        /// <summary>
        /// Shared sentinel with every axis invalid, a zero vector and NaN timestamps.
        /// </summary>
        public static readonly AggregatedHeadRotation Invalid = new AggregatedHeadRotation(HeadRotationValidity.InvalidXyz, Vector3.Zero, double.NaN, double.NaN);
    }
}
