/*
 * Windsor container that injects no properties, so only constructor dependencies are filled, and
 * that can resolve collection-typed dependencies from every registered implementation.
 */
using Castle.Windsor;
using System.Linq;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.MicroKernel.ModelBuilder.Inspectors;

namespace Tobii.EyeX.Interaction.Core.Bootstrapping
{
    public sealed class ApplicationContainer : WindsorContainer
    {
        public ApplicationContainer()
            : base()
        {
            // Single throws unless exactly one such inspector is registered.
            var propertyContributor = Kernel.ComponentModelBuilder.Contributors.OfType<PropertiesDependenciesModelInspector>().Single();
            Kernel.ComponentModelBuilder.RemoveContributor(propertyContributor);
            Kernel.Resolver.AddSubResolver(new CollectionResolver(this.Kernel, true));
        }
    }
}
