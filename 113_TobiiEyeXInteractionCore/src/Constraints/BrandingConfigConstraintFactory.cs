/*
 * Builds BrandingConfigConstraint objects by checking an attribute's Type against the types mapped
 * from the branding configuration's available features.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Tobii.EyeX.Branding.Framework;
  using Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

  public class BrandingConfigConstraintFactory : IConstraintFactory<BrandingConfigConstraintAttribute>
  {
    private readonly List<Type> _types = new List<Type>();

    public BrandingConfigConstraintFactory(IBrandingManager brandingConfigManager)
    {
      // If the branding configuration or its feature list is missing, _types stays empty and every
      // constraint then gets FalseValue.
      var availableFeature = brandingConfigManager.BrandingConfiguration?.GetAvailableFeatures();
      if (availableFeature != null)
      {
        // Features with no matching type are dropped, and the list is filled once here and never
        // refreshed.
        _types.AddRange(availableFeature.Select(t => t.GetCorrespondingTypeForFeature()).Where(t => t != null));
      }
    }

    public IConstraint CreateConstraint(BrandingConfigConstraintAttribute constraintAttribute)
    {
      var isAvailable = _types.Contains(constraintAttribute.Type);
      return new BrandingConfigConstraint(constraintAttribute, isAvailable);
    }
  }
}
