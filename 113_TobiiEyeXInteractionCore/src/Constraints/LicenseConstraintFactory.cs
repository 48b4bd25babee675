/*
 * Creates LicenseConstraint objects that all query the same injected license provider, so one
 * LicensesUpdated event re-evaluates every license constraint made here.
 */
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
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
            // Each call makes a fresh constraint bound to the given attribute's license
            // identifier.
            return new LicenseConstraint(constraintAttribute, _featureLicenseProvider);
        }
    }
}
