/*
 * Constraint whose level is fixed when it is built, by comparing the current bundle stack with the
 * attribute's BundleStack. Equal values, such as 2 and 2, give TrueValue; any other value, such as
 * 3, gives FalseValue.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
  public class BundleStackConstraint : IConstraint
  {
    private readonly int _bundleStack;

    public BundleStackConstraint(BundleStackConstraintAttribute constraintAttribute, int bundleStack)
    {
      _bundleStack = bundleStack;
      ConstraintLevel = bundleStack == constraintAttribute.BundleStack
        ? constraintAttribute.TrueValue
        : constraintAttribute.FalseValue;
    }

    public ConstraintLevel ConstraintLevel { get; }
    public bool IsPermanent { get; } = true;

    /// <summary>
    /// The accessors discard handlers because the level cannot change after construction.
    /// </summary>
    public event EventHandler ConstraintLevelChanged
    {
      add { }
      remove { }
    }
  }
}
