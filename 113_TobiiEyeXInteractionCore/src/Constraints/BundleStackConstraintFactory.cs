/*
 * Creates BundleStackConstraint objects and reads the provider's CurrentBundleStack on each call.
 * Each constraint keeps the value from the moment it was created and does not follow later
 * changes.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
  public class BundleStackConstraintFactory : IConstraintFactory<BundleStackConstraintAttribute>
  {
    private IBundleStackProvider _bundleStackProvider;

    public BundleStackConstraintFactory(IBundleStackProvider bundleStackProvider)
    {
      _bundleStackProvider = bundleStackProvider;
    }

    public IConstraint CreateConstraint(BundleStackConstraintAttribute constraintAttribute)
    {
      return new BundleStackConstraint(constraintAttribute, _bundleStackProvider.CurrentBundleStack);
    }
  }
}
