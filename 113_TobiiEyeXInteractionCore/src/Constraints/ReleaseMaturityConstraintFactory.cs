/*
 * Creates one ReleaseMaturityConstraint per attribute, and all of them share the injected
 * provider. Each constraint reads the provider whenever its level is queried and subscribes to its
 * change event, so it follows maturity changes after it is created.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  using Tobii.EyeX.Interaction.Core.Settings;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

  public class ReleaseMaturityConstraintFactory : IConstraintFactory<ReleaseMaturityConstraintAttribute>
  {
    private readonly IReleaseMaturityProvider _releaseMaturityProvider;

    public ReleaseMaturityConstraintFactory(IReleaseMaturityProvider releaseMaturityProvider)
    {
      this._releaseMaturityProvider = releaseMaturityProvider;
    }

    public IConstraint CreateConstraint(ReleaseMaturityConstraintAttribute constraintAttribute)
    {
      return new ReleaseMaturityConstraint(constraintAttribute, this._releaseMaturityProvider);
    }
  }
}
