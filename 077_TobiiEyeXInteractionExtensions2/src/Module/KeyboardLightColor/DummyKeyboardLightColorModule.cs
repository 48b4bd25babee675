/*
 * Meets the keyboard light color module contract while registering no features in the supplied
 * toggler.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;

namespace Tobii.EyeX.Interaction.Extensions2.Module.KeyboardLightColor
{

	public class DummyKeyboardLightColorModule : IKeyboardLightColorModule
	{

		public void RegisterFeaturesIn(IFeatureToggler featureToggler)
		{

		}
	}
}
