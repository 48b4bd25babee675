/*
 * Maps whether a feature license is held into a constraint level. The constructor subscribes to
 * LicensesUpdated and evaluates once. Each update queries HasLicense again with the attribute's
 * LicenseGuid, and the private setter raises ConstraintLevelChanged only on an actual change.
 */
using System;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class LicenseConstraint : IConstraint
    {
        private ConstraintLevel _constraintLevel;
        private LicenseConstraintAttribute _constraintAttribute;
        private IFeatureLicenseProvider _featureLicenseProvider;

        public LicenseConstraint(LicenseConstraintAttribute constraintAttribute, IFeatureLicenseProvider featureLicenseProvider)
        {
            _constraintAttribute = constraintAttribute;
            _featureLicenseProvider = featureLicenseProvider;

            // Through this handler, the provider keeps a reference to the constraint for as long
            // as the subscription stands.
            _featureLicenseProvider.LicensesUpdated += _featureLicenseProvider_LicensesUpdated;

            UpdateConstraintLevel();
        }

        private void _featureLicenseProvider_LicensesUpdated(object sender, System.EventArgs e)
        {
            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            private set
            {
                if (_constraintLevel == value) { return; }
                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Has no initializer and no assignment, so it reads false.
        /// </summary>
        public bool IsPermanent { get; }

        private void UpdateConstraintLevel()
        {
            // For example, if the provider holds the attribute's LicenseGuid, the level becomes
            // TrueValue. After an update that removes that license it becomes FalseValue, and
            // listeners are notified once.
            ConstraintLevel = _featureLicenseProvider.HasLicense(_constraintAttribute.LicenseGuid) ? _constraintAttribute.TrueValue : _constraintAttribute.FalseValue;
        }
    }
}
