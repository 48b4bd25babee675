/*
 * Availability constraint that compares the attribute's minimal release maturity with the
 * provider's current maturity each time ConstraintLevel is read. It passes on the provider's
 * change notifications as its own ConstraintLevelChanged event.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  using System;

  using Tobii.EyeX.Interaction.Core.Settings;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

  public class ReleaseMaturityConstraint : IConstraint
  {
    private readonly ReleaseMaturityConstraintAttribute _constraintAttribute;
    private readonly IReleaseMaturityProvider _releaseMaturityProvider;

    public ReleaseMaturityConstraint(
      ReleaseMaturityConstraintAttribute constraintAttribute,
      IReleaseMaturityProvider releaseMaturityProvider)
    {
      this._constraintAttribute = constraintAttribute;
      this._releaseMaturityProvider = releaseMaturityProvider;
      // The lambda captures this, so the provider keeps a reference to the constraint for as long
      // as the subscription exists.
      this._releaseMaturityProvider.CurrentReleaseMaturityChanged += (sender, args) =>
        {
          this.ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
        };
    }

    public event EventHandler ConstraintLevelChanged;

    public ReleaseMaturity MinimalReleaseMaturity => this._constraintAttribute.ReleaseMaturity;

    public ConstraintLevel ConstraintLevel
    {
      get
      {
        ReleaseMaturity releaseMaturity = this._releaseMaturityProvider.CurrentReleaseMaturity;

        // Enum values are compared. The result is TrueValue while the attribute's maturity is at
        // least the current one; for example, attribute 1 and current 2 give FalseValue.
        if (this._constraintAttribute.ReleaseMaturity < releaseMaturity)
        {
          return this._constraintAttribute.FalseValue;
        }

        return this._constraintAttribute.TrueValue;
      }
    }

    /// <summary>
    /// Never assigned, so it is always false, which fits a level that changes with the provider.
    /// </summary>
    public bool IsPermanent { get; }
  }
}
