/*
 * Keeps one tracking device type up to date from three availability constraints and the engine's
 * eye tracker integration type, with the installed software bundle as a fallback. The constructor
 * subscribes to each source, reads its current value and then derives the first type. Each later
 * change updates one flag and recomputes the type under a shared lock. The DeviceType setter
 * raises DeviceTypeChanged only when the value really differs, and Dispose removes every
 * subscription the constructor made.
 */
using System;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.Interaction;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceTypeProvider : ITrackingDeviceTypeProvider
    {
        private readonly IAvailabilityController _availabilityController;
        private readonly IBundleInformation _bundleInformation;
        private readonly IEyeTrackerIntegrationTypeStateObserver _eyeTrackerIntegrationTypeStateObserver;
        /// <summary>
        /// Guards the flags and the recompute, so concurrent change notifications can't interleave
        /// a flag write with a read of the others.
        /// </summary>
        private readonly object _lockObject = new object();
        private bool _eyeXLiteDeviceConnected;
        private bool _hasHadGazeDeviceConnected;
        private bool _hasHadPresenceDeviceConnected;
        private bool _isEyeTrackerHeadMounted;
        private TrackingDeviceType _deviceType;

        public TrackingDeviceTypeProvider(
            IAvailabilityController availabilityController,
            IBundleInformation bundleInformation,
            IEyeTrackerIntegrationTypeStateObserver eyeTrackerIntegrationTypeStateObserver)
        {
            _availabilityController = availabilityController;
            _bundleInformation = bundleInformation;
            _eyeTrackerIntegrationTypeStateObserver = eyeTrackerIntegrationTypeStateObserver;

            // Subscribing before reading the current level means a change that lands after the
            // read is still delivered instead of being lost between the two steps. A null level
            // counts as not available.
            _availabilityController.Subscribe(typeof(IsEyeXLiteConnected), LiteConnectedConstraintLevelChangedAction);
            var constraintLevel = _availabilityController.GetConstraintLevel(typeof(IsEyeXLiteConnected));
            _eyeXLiteDeviceConnected = constraintLevel.HasValue && constraintLevel.Value == ConstraintLevel.Available;

            _availabilityController.Subscribe(typeof(HighestEverDeviceGazeCapability), HasHadGazeConstraintLevelChangedAction);
            constraintLevel = _availabilityController.GetConstraintLevel(typeof(HighestEverDeviceGazeCapability));
            _hasHadGazeDeviceConnected = constraintLevel.HasValue && constraintLevel.Value == ConstraintLevel.Available;

            _availabilityController.Subscribe(typeof(HighestEverDevicePresenceCapability), HasHadPresenceConstraintLevelChangedAction);
            constraintLevel = _availabilityController.GetConstraintLevel(typeof(HighestEverDevicePresenceCapability));
            _hasHadPresenceDeviceConnected = constraintLevel.HasValue && constraintLevel.Value == ConstraintLevel.Available;

            _eyeTrackerIntegrationTypeStateObserver.Changed += EyeTrackerIntegrationTypeStateObserverOnChanged;
            
            // An absent state value is treated as an empty string, which does not match the
            // head-mounted constant.
            _isEyeTrackerHeadMounted = _eyeTrackerIntegrationTypeStateObserver.CurrentValue.GetValueOrDefault(string.Empty) == EyetrackerIntegrationTypeStateExtensions.EyetrackerIntegrationTypeHeadMounted;

            // Must run last, since it reads every flag set above.
            _deviceType = GetDeviceType();
        }

        public event EventHandler<TrackingDeviceType> DeviceTypeChanged;

        public TrackingDeviceType DeviceType
        {
            get { return _deviceType; }
            // Assigning the value it already holds does nothing, so listeners hear only real
            // transitions.
            set
            {
                if (_deviceType == value)
                {
                    return;
                }
                _deviceType = value;
                this.LogInfo($"DeviceType changed to: {value}");
                DeviceTypeChanged?.Raise(this, value);
            }
        }

        /// <summary>
        /// Checks in a fixed priority: head mounted first, then a connected lite device, then the
        /// gaze flag, and otherwise the bundle registry result. For example, with no head mount, no
        /// lite device, the gaze flag false and the lite bundle installed, the result is Lite. Once
        /// the gaze flag is true the result is Gaze regardless of the bundle, unless a lite device
        /// is connected or the tracker is head mounted.
        /// </summary>
        private TrackingDeviceType GetDeviceType()
        {
            lock (_lockObject)
            {
                if (_isEyeTrackerHeadMounted)
                {
                    return TrackingDeviceType.HeadMountedDevice;
                }
                if (_eyeXLiteDeviceConnected)
                {
                    return TrackingDeviceType.Lite;
                }
                if (_hasHadGazeDeviceConnected)
                {
                    return TrackingDeviceType.Gaze;
                }
                return _bundleInformation.LiteSoftwareInstalled ? TrackingDeviceType.Lite : TrackingDeviceType.Gaze;
            }
        }

        private void LiteConnectedConstraintLevelChangedAction(ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            var newConstraintLevel = constraintChangedEventArgs.NewConstraintLevel;

            // A C# lock is reentrant on the same thread, so the nested lock in GetDeviceType
            // doesn't block, and DeviceTypeChanged subscribers run while this lock is held.
            lock (_lockObject)
            {
                _eyeXLiteDeviceConnected = newConstraintLevel == ConstraintLevel.Available;
                DeviceType = GetDeviceType();
            }
        }

        private void HasHadGazeConstraintLevelChangedAction(ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            var newConstraintLevel = constraintChangedEventArgs.NewConstraintLevel;

            lock (_lockObject)
            {
                _hasHadGazeDeviceConnected = newConstraintLevel == ConstraintLevel.Available;
                DeviceType = GetDeviceType();
            }
        }

        private void HasHadPresenceConstraintLevelChangedAction(ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            var newConstraintLevel = constraintChangedEventArgs.NewConstraintLevel;

            lock (_lockObject)
            {
                _hasHadPresenceDeviceConnected = newConstraintLevel == ConstraintLevel.Available;
                DeviceType = GetDeviceType();
            }
        }

        private void EyeTrackerIntegrationTypeStateObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
        {
            lock (_lockObject)
            {
                // This path uses the IsHeadMounted extension on the new value, and an absent value
                // becomes an empty string.
                _isEyeTrackerHeadMounted = engineStateValue.GetValueOrDefault(string.Empty).IsHeadMounted();
                DeviceType = GetDeviceType();
            }
        }

        /// <summary>
        /// Unsubscribes the same handler methods the constructor registered. Listeners on
        /// DeviceTypeChanged are left in place.
        /// </summary>
        public void Dispose()
        {
            _eyeTrackerIntegrationTypeStateObserver.Changed -= EyeTrackerIntegrationTypeStateObserverOnChanged;
            _availabilityController.Unsubscribe(typeof(IsEyeXLiteConnected), LiteConnectedConstraintLevelChangedAction);
            _availabilityController.Unsubscribe(typeof(HighestEverDeviceGazeCapability), HasHadGazeConstraintLevelChangedAction);
            _availabilityController.Unsubscribe(typeof(HighestEverDevicePresenceCapability), HasHadPresenceConstraintLevelChangedAction);
        }
    }
}
