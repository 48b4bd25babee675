/*
 * Tracks whether a precision touchpad is present and maps the result to one of two constraint
 * levels supplied by an attribute. The level is computed once at construction and again on each
 * device-watcher change by asking the device name service for a name. A found name selects
 * TrueValue, and otherwise FalseValue is used. Listeners hear ConstraintLevelChanged only when the
 * newly computed level differs from the stored one.
 */
using System;
using Tobii.EyeX.Interaction.Core.Devices;
using Tobii.EyeX.Interaction.PtpDriverClient;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Configuration
{
    public class PrecisionTouchpadConstraint : IConstraint
    {
        private readonly PrecisionTouchpadConstraintAttribute _constraintAttribute;
        private readonly IPtpDeviceNameService _deviceNameService;
        private readonly IDeviceWatcher _deviceWatcher;
        private ConstraintLevel _constraintLevel;

        public PrecisionTouchpadConstraint(PrecisionTouchpadConstraintAttribute constraintAttribute, IPtpDeviceNameService deviceNameService, IDeviceWatcher deviceWatcher)
        {
            _constraintAttribute = constraintAttribute;
            _deviceNameService = deviceNameService;
            _deviceWatcher = deviceWatcher;
            // The handler is attached before the first evaluation, so every later device change
            // triggers a fresh evaluation for this instance.
            _deviceWatcher.DeviceChanged += DeviceWatcherOnDeviceChanged;
            // Nothing can have subscribed to ConstraintLevelChanged yet, so this initial
            // assignment stores the level without notifying anyone.
            ConstraintLevel = EvaluateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel
        {
            get { return _constraintLevel; }
            private set
            {
                // Repeated device changes that leave touchpad presence unchanged return here and
                // raise no event.
                if (_constraintLevel == value) return;
                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent { get; }

        private void DeviceWatcherOnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            ConstraintLevel = EvaluateConstraintLevel();
        }

        private ConstraintLevel EvaluateConstraintLevel()
        {
            string ptpDeviceName;
            if (_deviceNameService.TryGetDeviceName(out ptpDeviceName))
            {
                this.LogDebug($"PTP Constraint: Found device with name '{ptpDeviceName}'");
                return _constraintAttribute.TrueValue;
            }

            this.LogDebug("PTP Constraint: Device not found");
            return _constraintAttribute.FalseValue;
        }
    }
}
