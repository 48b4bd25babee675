/*
 * Creates a LicenseConstraint per attribute, all sharing the provider given to the factory. Each
 * created constraint subscribes to that provider's LicensesUpdated in its own constructor.
 */
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class LicenseConstraintFactory : IConstraintFactory<LicenseConstraintAttribute>
    {
        private IFeatureLicenseProvider _featureLicenseProvider;

        public LicenseConstraintFactory(IFeatureLicenseProvider featureLicenseProvider)
        {
            _featureLicenseProvider = featureLicenseProvider;
        }

        public IConstraint CreateConstraint(LicenseConstraintAttribute constraintAttribute)
        {
            // A new constraint per call; none is cached.
            return new LicenseConstraint(constraintAttribute, _featureLicenseProvider);
        }
    }
}
