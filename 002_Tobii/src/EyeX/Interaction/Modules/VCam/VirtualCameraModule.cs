/*
 * Hands the single virtual camera feature to the feature toggler, together with a selector for the
 * VCam section of the user settings. The module keeps no other state.
 */
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;

namespace Tobii.EyeX.Interaction.Modules.VCam
{
    public class VirtualCameraModule : IModule
    {
        VirtualCameraFeature _virtualCameraFeature;

        public VirtualCameraModule(VirtualCameraFeature virtualCameraFeature)
        {
            _virtualCameraFeature = virtualCameraFeature;
        }
        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            featureToggler.RegisterRunnable(_virtualCameraFeature, settings => settings.VCam, null);
        }
    }
}
