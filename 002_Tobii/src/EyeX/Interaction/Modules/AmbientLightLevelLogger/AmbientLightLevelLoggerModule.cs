/*
 * Hands the ambient light logger feature to the feature toggler. It is paired with a selector that
 * reads the AmbientLightLevelLogger user setting, and the third argument is passed as null.
 */
using System.Linq.Expressions;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.AmbientLightLevelLogger
{
    public sealed class AmbientLightLevelLoggerModule : IModule
    {
        private readonly AmbientLightLevelLoggerFeature _ambientLightLevelLoggerFeature;

        public AmbientLightLevelLoggerModule(AmbientLightLevelLoggerFeature ambientLightLevelLoggerFeature)
        {
            _ambientLightLevelLoggerFeature = ambientLightLevelLoggerFeature;
        }

        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            featureToggler.RegisterRunnable(_ambientLightLevelLoggerFeature, (IUserSettings settings) => { return settings.AmbientLightLevelLogger; }, null);
        }
    }
}
