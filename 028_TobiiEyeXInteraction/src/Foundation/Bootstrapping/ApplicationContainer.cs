using System.Linq;
using Castle.MicroKernel.ModelBuilder.Inspectors;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    public sealed class ApplicationContainer : WindsorContainer
    {
        public ApplicationContainer()
        {
            // Disabled property dependencies to avoid having to mark all dependencies as optional
            var propertyDependencyContributor = Kernel.ComponentModelBuilder.Contributors.OfType<PropertiesDependenciesModelInspector>().Single();
            Kernel.ComponentModelBuilder.RemoveContributor(propertyDependencyContributor);
            Kernel.Resolver.AddSubResolver(new CollectionResolver(Kernel, true)); //allow empty     // Needed for ResolveAll
        }
    }
}
