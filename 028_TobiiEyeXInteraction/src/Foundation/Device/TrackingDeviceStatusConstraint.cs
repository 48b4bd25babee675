/*
 * Keeps a constraint level in line with the tracker connection and the device status. The
 * constructor subscribes to both providers' change events, and every event, like construction,
 * ends in UpdateConstraintLevel, which reads the current state instead of event data. A lost
 * connection gives FalseValue at once. Otherwise the detailed status is reduced to Available or
 * Unavailable and compared with the attribute's RequiredDeviceStatus.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceStatusConstraint : IConstraint
    {
        private readonly TrackingDeviceStatusConstraintAttribute _constraintAttribute;

        private readonly ITrackingDeviceStatusProvider _trackingDeviceStatusProvider;

        private readonly IConnectionStateProvider _connectionStateProvider;

        public event EventHandler ConstraintLevelChanged;

        public TrackingDeviceStatusConstraint(TrackingDeviceStatusConstraintAttribute constraintAttribute,
            ITrackingDeviceStatusProvider trackingDeviceStatusProvider, IConnectionStateProvider connectionStateProvider)
        {
            _constraintAttribute = constraintAttribute;
            _trackingDeviceStatusProvider = trackingDeviceStatusProvider;
            _connectionStateProvider = connectionStateProvider;

            _connectionStateProvider.ConnectionStateChanged += ConnectionStateProviderOnConnectionStateChanged;
            _trackingDeviceStatusProvider.EyeTrackingDeviceStatusChanged += TrackerStatusProviderOnEyeTrackingTrackerStatusChanged;

            // Computes the initial level after subscribing; if the status is still unknown, the
            // level stays at its enum default.
            UpdateConstraintLevel();
        }

        private ConstraintLevel _constraintLevel;

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            private set
            {
                // Skips equal values so ConstraintLevelChanged fires only on actual transitions;
                // the private setter leaves UpdateConstraintLevel as the only writer.
                if (_constraintLevel == value)
                {
                    return;
                }

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent => false;

        private void TrackerStatusProviderOnEyeTrackingTrackerStatusChanged(object sender, EventArgs eventArgs)
        {
            UpdateConstraintLevel();
        }

        private void ConnectionStateProviderOnConnectionStateChanged(object sender, EventArgs e)
        {
            UpdateConstraintLevel();
        }

        private void UpdateConstraintLevel()
        {
            // Disconnection wins over everything else, so FalseValue results even when
            // RequiredDeviceStatus is DontCare or Unavailable.
            if (!_connectionStateProvider.Connected)
            {
                ConstraintLevel = _constraintAttribute.FalseValue;
                return;
            }

            EyeTrackingDeviceStatus? trackerStatus = _trackingDeviceStatusProvider.EyeTrackingDeviceStatus;
            // An unknown status leaves the previous level in place rather than guessing.
            if (trackerStatus == null)
            {
                return;
            }

            this.LogDebug($"Updated eyeTrackingDeviceStatus to {trackerStatus}");

            ConstraintLevel = GetNewConstraintLevel(trackerStatus.Value);
        }

        private ConstraintLevel GetNewConstraintLevel(EyeTrackingDeviceStatus deviceStatus)
        {
            var dontCareValue = _constraintAttribute.TrueValue;

            // DontCare is met by any status, including ones the switch below would reject.
            if (_constraintAttribute.RequiredDeviceStatus == DeviceStatus.DontCare)
            {
                return dontCareValue;
            }

            //Convert to DeviceStatus
            DeviceStatus deviceStatusInternal = DeviceStatus.DontCare;
            // Reduces the detailed tracker status to Available or Unavailable; a device that is
            // connected but not configured, or in error, counts as Unavailable.
            switch (deviceStatus)
            {
                case EyeTrackingDeviceStatus.Tracking:
                case EyeTrackingDeviceStatus.TrackingPaused:
                case EyeTrackingDeviceStatus.Configuring:
                    deviceStatusInternal = DeviceStatus.Available;
                    break;
                case EyeTrackingDeviceStatus.Initializing:
                case EyeTrackingDeviceStatus.NotAvailable:
                case EyeTrackingDeviceStatus.InvalidConfiguration:
                case EyeTrackingDeviceStatus.DeviceNotConnected:
                case EyeTrackingDeviceStatus.UnknownError:
                case EyeTrackingDeviceStatus.ConnectionError:
                case EyeTrackingDeviceStatus.TrackingUnavailable:
                    deviceStatusInternal = DeviceStatus.Unavailable;
                    break;
                // Status values outside the listed ones throw, and the exception escapes through
                // UpdateConstraintLevel into the constructor or the event handler that called it.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Check if the constraint is fulfilled
            if (deviceStatusInternal != _constraintAttribute.RequiredDeviceStatus)
            {
                return _constraintAttribute.FalseValue;
            }
            else
            {
                return _constraintAttribute.TrueValue;
            }
        }
    }
}
