using Tobii.EyeX.Interaction.Core.FeatureToggling;

namespace Tobii.EyeX.Interaction.Core
{
    /// <summary>
    /// A module contributes its features to the shared feature toggler during setup.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Implementer of IFeature class should use 'resistant' methods (besides SetEnabled):
        /// Resist(Feature feature).Stop();
        /// Resist(Feature feature).ResumeOrStart();
        /// by doing that IFeature instance will be able to independently to overwrite changes set in feature toggler.
        /// </summary>
        void RegisterFeaturesIn(IFeatureToggler featureToggler);
    }
}
