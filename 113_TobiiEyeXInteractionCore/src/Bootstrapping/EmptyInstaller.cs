using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;

namespace Tobii.EyeX.Interaction.Core.Bootstrapping
{
    /// <summary>
    /// Empty windsor installer, used to make assemblies discoverable by windsor
    /// only (and therefore testable).
    /// </summary>
    public class EmptyInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
        }
    }
}
