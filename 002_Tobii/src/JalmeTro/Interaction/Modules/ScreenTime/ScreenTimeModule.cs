/*
 * Holds the two screen-time features and registers each with the feature toggler, paired with a
 * selector for its own settings section.
 */
using Tobii.JalmeTro.Interaction.Foundation;
using Tobii.JalmeTro.Interaction.Foundation.FeatureToggling;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime
{
	public class ScreenTimeModule : IModule
	{
		private readonly DistanceToScreenFeature _distanceToScreenFeature;
		private readonly ScreenBreaksFeature _screenBreaksFeature;

		/// <summary>
		/// Both features come from the container, where the installer registers them as components.
		/// </summary>
		public ScreenTimeModule(DistanceToScreenFeature distanceToScreenFeature,
			ScreenBreaksFeature screenBreaksFeature)
		{
			_distanceToScreenFeature = distanceToScreenFeature;
			_screenBreaksFeature = screenBreaksFeature;
		}

		public void RegisterFeaturesIn(IFeatureToggler featureToggler)
		{
			featureToggler.RegisterRunnable(_distanceToScreenFeature, settings => settings.Screentime.DistanceToScreen);
			featureToggler.RegisterRunnable(_screenBreaksFeature, settings => settings.Screentime.ScreenBreaks);
		}
	}
}
