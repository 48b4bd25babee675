/*
 * Constraint with a fixed level. The constructor takes the attribute's TrueValue when the feature
 * is available and FalseValue otherwise, and IsPermanent is true. The event accessors drop
 * subscribers, so handlers are never stored or called.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  using System;

  using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

  public class BrandingConfigConstraint : IConstraint
  {
    public BrandingConfigConstraint(
      BrandingConfigConstraintAttribute brandingConfigConstraintAttribute,
      bool isAvailable)
    {
      this.ConstraintLevel = isAvailable ? brandingConfigConstraintAttribute.TrueValue : brandingConfigConstraintAttribute.FalseValue;
    }

    public ConstraintLevel ConstraintLevel { get; }
    public bool IsPermanent { get; } = true;

    public event EventHandler ConstraintLevelChanged
    {
      add
      {
      }

      remove
      {
      }
    }
  }
}
