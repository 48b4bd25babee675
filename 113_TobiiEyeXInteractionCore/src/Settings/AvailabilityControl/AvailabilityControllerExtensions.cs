/*
 * Feeds the availability controller from configuration. One method registers every module,
 * submodule and feature type from the user settings structure together with its parent module. The
 * other adds a permanent Hidden and Disabled constraint for each feature the branding
 * configuration marks unavailable.
 */
using Tobii.EyeX.Branding.Framework;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Structure;

namespace Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl
{
	public static class AvailabilityControllerExtensions
	{
		public static void ApplyBrandingConfigConstraints(this IAvailabilityController @this, IBrandingManager brandingManager)
		{
			// A missing branding configuration or a null feature list leaves the controller
			// unchanged.
			var unavailableFeatures = brandingManager.BrandingConfiguration?.GetUnavailableFeatures();
			if (unavailableFeatures == null)
			{
				return;
			}

			foreach (var brandableFeature in unavailableFeatures)
			{
				var type = brandableFeature.GetCorrespondingTypeForFeature();

				if (type == null)
				{
					continue;
				}

				// With AvailabilityController, the type must already be registered, so
				// InitializeWithSettingsTypes has to run first.
				@this.AddConstraint(type, new PermanentConstraint(ConstraintLevel.Hidden | ConstraintLevel.Disabled));
			}
		}

		public static void InitializeWithSettingsTypes(this IAvailabilityController @this, IUserSettings userSettings)
		{
			var structure = userSettings.Structure;
			// Modules come before features, because AddType ignores a later call for a type that
			// was first registered implicitly as a parent with no parent of its own.
			foreach (var moduleNode in structure.ModulesAndSubmodules)
			{
				@this.AddType(moduleNode.Type, structure.GetParentModuleNode(moduleNode.Type)?.Type);
			}

			foreach (var featureNode in structure.Features)
			{
				@this.AddType(featureNode.Type, structure.GetParentModuleNode(featureNode.Type)?.Type);
			}
		}
	}
}
