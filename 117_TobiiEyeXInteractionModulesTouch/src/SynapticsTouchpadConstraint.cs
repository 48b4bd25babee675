using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// Evaluated once, in the constructor. Level and justification never change afterwards, which
    /// is why IsPermanent is true and the change events have empty accessors.
    /// </summary>
    public class SynapticsTouchpadConstraint : IJustifyingConstraint<SynapticsTouchpadDriverError>
    {
        private readonly SynapticsTouchpadConstraintAttribute _constraintAttribute;
        private readonly Version _minimalDriverVersion;
        private readonly Version _currentDriverVersion;

        public bool IsPermanent { get; } = true;

        public SynapticsTouchpadConstraint(SynapticsTouchpadConstraintAttribute constraintAttribute, SynapticsTouchpadInfoProvider synapticsTouchpadInfoProvider)
        {
            _constraintAttribute = constraintAttribute;

            _minimalDriverVersion = _constraintAttribute.GetMinimalDriverVersion();
            _currentDriverVersion = synapticsTouchpadInfoProvider.TouchpadDriverVersion;

            UpdateConstraintLevel();
        }

        /// <summary>
        /// Order matters: the missing-driver check must come before the comparison, so both
        /// versions are non-null when they are compared.
        /// </summary>
        private void UpdateConstraintLevel()
        {
            // If there is no minimal driver version set in the plugin, the constraint is always true.
            if (_minimalDriverVersion == null && _currentDriverVersion != null)
            {
                ConstraintLevel = _constraintAttribute.TrueValue;
                return;
            }

            // If the constraint has no driver version set, there is a problem installing the driver manager
            if (_currentDriverVersion == null)
            {
                // Also reached when no minimum is set, so a missing driver manager fails even a
                // plugin without a version requirement.
                ConstraintLevel = _constraintAttribute.FalseValue;
                Justification = SynapticsTouchpadDriverError.DriverNotExisting;
                return;
            }

            // When everything above, we check if the current driver version is bigger than the the minimal requirement
            if (_currentDriverVersion < _minimalDriverVersion)
            {
                ConstraintLevel = _constraintAttribute.FalseValue;
                Justification = SynapticsTouchpadDriverError.DriverVersionIsOld;
                return;
            }

            ConstraintLevel = _constraintAttribute.TrueValue;
        }

        public ConstraintLevel ConstraintLevel { get; private set; }

        public SynapticsTouchpadDriverError Justification { get; private set; }

        public event EventHandler ConstraintLevelChanged { add { } remove { } }

        public event EventHandler JustificationChanged { add { } remove { } }
    }
}
