/*
 * Provides a WPF application base that can refuse to run as a second instance, builds a
 * dependency-injection container at startup and tears it down on exit. The constructor checks a
 * named mutex first. Startup builds the container through InitializeComposition, then lets the
 * base class start, then calls OnInitialize. Exit runs OnUninitialize before the container is
 * uninitialized. Derived classes hook in by overriding these virtual methods.
 */
namespace Tobii.EyeX.Common.Application
{
    using System.Windows;
    using Microsoft.Extensions.DependencyInjection;
    using Tobii.EyeX.Common.Ioc;

    using Tobii.Experience.Logging.Abstractions;
    using PropertyBag;
    using Threading;

    public class ApplicationBase : System.Windows.Application
    {
        private SingleInstanceApplicationMutex _siaMutex;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationBase" /> class.
        /// </summary>
        /// <param name="isSingleInstance">Whether this is a single instance only application.</param>
        /// <param name="shutdownMode">Specifies when the application should shut down. The default is OnLastWindowClose</param>
        public ApplicationBase(
            bool isSingleInstance = true, 
            ShutdownMode shutdownMode = ShutdownMode.OnLastWindowClose)
        {
            // When another instance already holds the mutex, TryInitializeMutex has already
            // requested shutdown, and returning here leaves IsRunning false, Settings null and
            // ShutdownMode unchanged.
            if (isSingleInstance && !this.TryInitializeMutex())
            {
                return;
            }

            this.IsRunning = true;
            this.Settings = new AppSettingsPropertyBag();
            this.ShutdownMode = shutdownMode;
        }

        protected bool IsRunning { get; private set; }

        public AppSettingsPropertyBag Settings { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            this.LogInfo("Initializing container");
            // The container is built before base.OnStartup, so services registered here, including
            // the UI dispatcher provider, exist when Startup handlers and OnInitialize run.
            Composition.Initialize(InitializeComposition);

            base.OnStartup(e);

            this.LogInfo("Initializing application");
            this.OnInitialize();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.CleanUp();
            base.OnExit(e);
        }

        protected virtual void InitializeComposition(IServiceCollection serviceCollection)
        {
            // An override that skips this base call leaves IUiDispatcherProvider unregistered.
            serviceCollection.AddSingleton<IUiDispatcherProvider>(new UiDispatcherProvider { UiDispatcher = this.Dispatcher });
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnUninitialize()
        {
        }

        protected virtual void OnComposistionCompleted()
        {
        }

        protected bool TryInitializeMutex()
        {
            this._siaMutex = new SingleInstanceApplicationMutex();
            if (!this._siaMutex.IsFirstInstance)
            {
                this.Shutdown();
                return false;
            }

            return true;
        }

        private void CleanUp()
        {
            this.LogInfo("Cleaning up application");
            // Derived cleanup runs before the container is uninitialized, so it can still reach
            // registered services.
            this.OnUninitialize();

            Composition.UnInitialize();

            this.LogInfo("Clean up finished");
        }

        private class UiDispatcherProvider : IUiDispatcherProvider
        {
            public System.Windows.Threading.Dispatcher UiDispatcher { get; set; }
        }
    }
}
