/*
 * Connects the keyboard light feature to feature toggling: the container injects the empty
 * feature, and RegisterFeaturesIn passes it to the toggler together with a settings selector.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.FeatureToggling;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class KeyboardLightModule : IModule
    {
        private readonly KeyboardLightEmptyFeature _keyboardLightEmptyFeature;

        public KeyboardLightModule(KeyboardLightEmptyFeature keyboardLightEmptyFeature)
        {
            _keyboardLightEmptyFeature = keyboardLightEmptyFeature;
        }

        #region IModule members

        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            // The lambda reads the Keyboard value of the KeyboardLightEffect settings, which is
            // the setting the toggler ties to this feature.
            featureToggler.RegisterRunnable(
                _keyboardLightEmptyFeature,
                settings => settings.KeyboardLightEffect.Keyboard,
                null);
        }

        #endregion IModule members
    }
}
