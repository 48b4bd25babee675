/*
 * Registers the keyboard light module and its empty feature with a Castle Windsor container, so
 * the container can build the module and inject the feature through its constructor.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class KeyboardLightInstaller : IWindsorInstaller
    {
        #region IWindsorInstaller members

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<KeyboardLightModule>()
            );

            container.Register(
                Component.For<KeyboardLightEmptyFeature>()
            );
        }

        #endregion IWindsorInstaller members
    }
}
