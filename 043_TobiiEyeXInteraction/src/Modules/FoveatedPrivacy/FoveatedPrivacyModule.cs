using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;

namespace Tobii.EyeX.Interaction.Modules.FoveatedPrivacy
{
    public class FoveatedPrivacyModule : IModule
    {
        private readonly FoveatedPrivacyFeature _foveatedPrivacyFeature;

        public FoveatedPrivacyModule(FoveatedPrivacyFeature foveatedPrivacyFeature)
        {
            _foveatedPrivacyFeature = foveatedPrivacyFeature;
        }

        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            featureToggler.RegisterRunnable(_foveatedPrivacyFeature, settings => settings.Security.FoveatedPrivacy);
        }
    }
}
