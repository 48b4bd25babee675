using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Tobii.EyeX.Common.Ioc
{
    /// <summary>
    /// The process-wide service container: built once from the registrations the callback makes,
    /// released by <see cref="UnInitialize"/>.
    /// </summary>
    public static class Composition
    {
        private static ServiceProvider _container;

        public static IServiceProvider Container
        {
            get
            {
                if (_container == null)
                {
                    throw new InvalidOperationException("Composition is not initialized.");
                }

                return _container;
            }
        }

        public static void Initialize(Action<IServiceCollection> registerServices)
        {
            if (_container != null)
            {
                throw new InvalidOperationException("Composition is already initialized.");
            }

            var serviceCollection = new ServiceCollection();
            registerServices(serviceCollection);
            _container = serviceCollection.BuildServiceProvider();
        }

        public static void UnInitialize()
        {
            var container = _container;
            _container = null;
            container?.Dispose();
        }

        public static T ResolveInstance<T>()
        {
            return Container.Resolve<T>();
        }
    }

    public static class ServiceProviderExtensions
    {
        public static T Resolve<T>(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetRequiredService<T>();
        }

        public static IEnumerable<T> ResolveAll<T>(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetServices<T>();
        }
    }
}
