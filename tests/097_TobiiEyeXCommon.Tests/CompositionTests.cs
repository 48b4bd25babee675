using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.TestPlugin;
using Xunit;

namespace Tobii.EyeX.Common.Tests
{
    public class CompositionTests
    {
        [Fact]
        public void ResolvesWhatWasRegisteredUntilUninitialized()
        {
            var disposable = new Disposable();
            Composition.Initialize(services =>
            {
                services.AddSingleton<IDisposable>(s => disposable);
                services.AddSingleton<IGreeter, LocalGreeter>();
                services.AddSingleton<IGreeter, OtherGreeter>();
            });
            try
            {
                Assert.Same(disposable, Composition.ResolveInstance<IDisposable>());
                Assert.IsType<OtherGreeter>(Composition.ResolveInstance<IGreeter>());
                Assert.Equal(2, Composition.Container.ResolveAll<IGreeter>().Count());
            }
            finally
            {
                Composition.UnInitialize();
            }

            Assert.True(disposable.IsDisposed);
            Assert.Throws<InvalidOperationException>(() => Composition.ResolveInstance<IGreeter>());
        }

        [Fact]
        public void CatalogTakesExportsOnlyFromAssembliesMatchingItsPatterns()
        {
            var catalog = new ConfigurableCatalog();
            catalog.AddInterceptionBehavior(value => value is IGreeter greeter ? new Intercepted(greeter) : value);
            using (var container = new CompositionContainer(catalog))
            {
                var greetings = container.GetExportedValues<IGreeter>().Select(g => g.Greet()).ToArray();

                // This test assembly also marks an IGreeter export, but its file name matches no pattern.
                Assert.Equal(new[] { "intercepted plugin" }, greetings);
            }
        }

        private class Disposable : IDisposable
        {
            public bool IsDisposed { get; private set; }

            public void Dispose() => IsDisposed = true;
        }

        private class Intercepted : IGreeter
        {
            private readonly IGreeter _inner;

            public Intercepted(IGreeter inner) => _inner = inner;

            public string Greet() => "intercepted " + _inner.Greet();
        }
    }

    public class LocalGreeter : IGreeter
    {
        public string Greet() => "local";
    }

    [System.ComponentModel.Composition.Export(typeof(IGreeter))]
    public class OtherGreeter : IGreeter
    {
        public string Greet() => "other";
    }
}
