using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.Experience.Streaming.Api;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.EyeX.Interaction.Modules.FoveatedPrivacy
{
    public class FoveatedPrivacyInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The lens is only on the streaming API's internal surface, taken from the shared
            // feature API when first resolved.
            container.Register(
                Component.For<IFoveatedPrivacyFeature>()
                    .UsingFactoryMethod(kernel => ((IInternalFeatureApi)kernel.Resolve<IFeatureApi>()).FoveatedPrivacyFeature),
                Component.For<FoveatedPrivacyFeature>(),
                Component.For<FoveatedPrivacyModule>());
        }
    }
}
