/*
 * Gives TrueValue when the feature license provider holds the license whose GUID the attribute
 * names, and FalseValue otherwise. The check runs once in the constructor, after subscribing to
 * LicensesUpdated, and again on each update. A license that arrives or is removed later therefore
 * moves the level, and ConstraintLevelChanged fires only on a real change.
 */
using System;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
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

            _featureLicenseProvider.LicensesUpdated += _featureLicenseProvider_LicensesUpdated;

            UpdateConstraintLevel();
        }

        /// <summary>
        /// Ignores the event details and asks the provider again about the attribute's GUID.
        /// </summary>
        private void _featureLicenseProvider_LicensesUpdated(object sender, EventArgs e)
        {
            UpdateConstraintLevel();
        }

        public event EventHandler ConstraintLevelChanged;

        public ConstraintLevel ConstraintLevel
        {
            get 
            { 
                return _constraintLevel; 
            }

            // With a private setter, only license updates change the level; setting the same value
            // raises nothing.
            private set
            {
                if (_constraintLevel == value)
                {
                    return;
                }
                _constraintLevel = value;

                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent { get; } = false;

        private void UpdateConstraintLevel()
        {
            ConstraintLevel = _featureLicenseProvider.HasLicense(_constraintAttribute.LicenseGuid) ?
                _constraintAttribute.TrueValue : _constraintAttribute.FalseValue;
        }
    }

}
