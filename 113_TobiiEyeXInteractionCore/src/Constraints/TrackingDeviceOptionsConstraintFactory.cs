/*
 * Maps the tracking device's option flags to a constraint level. The factory hands its device
 * options strategy to each new TrackingDeviceOptionsConstraint, which evaluates once in its
 * constructor and again on every DeviceOptionsChanged event. The level is TrueValue only when the
 * device reports every option the attribute requires.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class TrackingDeviceOptionsConstraintFactory : IConstraintFactory<TrackingDeviceOptionsConstraintAttribute>
    {
        private readonly IGetDeviceOptionsStrategy _getDeviceOptions;

        public TrackingDeviceOptionsConstraintFactory(IGetDeviceOptionsStrategy getDeviceOptions)
        {
            _getDeviceOptions = getDeviceOptions;
        }

        public IConstraint CreateConstraint(TrackingDeviceOptionsConstraintAttribute constraintAttribute)
        {
            return new TrackingDeviceOptionsConstraint(constraintAttribute, _getDeviceOptions);
        }
    }

    public class TrackingDeviceOptionsConstraint : IConstraint
    {
        private readonly TrackingDeviceOptionsConstraintAttribute _constraintAttribute;
        private readonly IGetDeviceOptionsStrategy _deviceOptions;
        /// <summary>
        /// Starts at Breach; the first evaluation in the constructor replaces it.
        /// </summary>
        private ConstraintLevel _constraintLevel = ConstraintLevel.Breach;
        public event System.EventHandler ConstraintLevelChanged;

        public TrackingDeviceOptionsConstraint(TrackingDeviceOptionsConstraintAttribute constraintAttribute,IGetDeviceOptionsStrategy deviceOptions)
        {
            _constraintAttribute = constraintAttribute;
            _deviceOptions = deviceOptions;
            // Called directly with null arguments, which the handler never reads; it runs before
            // subscribing so the level is set first.
            OnDeviceOptionsChanged(this, null);
            _deviceOptions.DeviceOptionsChanged += OnDeviceOptionsChanged;
        }
        /// <summary>
        /// Never assigned, so it stays false.
        /// </summary>
        public bool IsPermanent { get; }

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            set
            {
                if (value == _constraintLevel) return;
                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void OnDeviceOptionsChanged(object sender, System.EventArgs e)
        {
            var deviceOptions = _deviceOptions.GetDeviceOptions();
            // Example: a device reporting flags A and B against a required A gives TrueValue; a
            // requirement of A and C gives FalseValue because C is missing.
            var constraintLevel = deviceOptions.HasFlag(_constraintAttribute.DeviceOptions)
                ? _constraintAttribute.TrueValue
                : _constraintAttribute.FalseValue;
            ConstraintLevel = constraintLevel;
        }
    }
}
