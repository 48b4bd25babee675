/*
 * Base bootstrapper for the WPF applications: it plugs a Windsor container into Caliburn.Micro's
 * service lookup, sets up logging and crash handlers, creates the EyeX client environment and the
 * Host, and tears them down on exit. The constructor creates the container and then calls
 * Initialize, which runs Configure. Subclasses extend Configure after calling the base, and may
 * call SetUiLanguage and IsOnlyRunningInstanceOfApplication. Caliburn then resolves everything
 * through GetInstance and GetAllInstances. The container, Host and environment are released in
 * OnExit, while the single-instance mutex is released only through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.MicroKernel.Registration;
using Tobii.EyeX.Interaction.Core.Bootstrapping;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;
using Environment = Tobii.EyeX.Client.Environment;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    public abstract class ApplicationBootstrapper : BootstrapperBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Kept in a field so the named mutex stays held for the application's lifetime; it is
        /// released in DisposeManagedResources.
        /// </summary>
        private SingleInstanceApplicationMutex _singleInstanceMutex;
        private Environment _foundationEnvironment;
        /// <summary>
        /// 0 until the first Dispose call, then 1; it is switched atomically in Dispose(bool).
        /// </summary>
        private int _isDisposed;

        protected readonly ApplicationContainer Container;
        /// <summary>
        /// Created in Configure and disposed in OnExit; it is null before Configure runs.
        /// </summary>
        protected Tobii.Interaction.Host Host { get; private set; }
        #endregion  // Fields

        #region Constructors
        /// <summary>
        /// Passing true lets Caliburn hook the WPF Application's startup and exit events. Container
        /// is assigned before Initialize because Initialize runs Configure, which registers into
        /// it.
        /// </summary>
        protected ApplicationBootstrapper() : base(true)
        {
            Container = new ApplicationContainer();
            Initialize();
        }
        #endregion  // Constructors

        /// <summary>
        /// An empty or whitespace language keeps the thread's current UI culture but still copies
        /// it into both process-wide defaults; a name such as "de-DE" is applied first. Both the
        /// formatting default and the UI default get the UI culture, so threads started later
        /// format numbers and dates the same way.
        /// </summary>
        protected void SetUiLanguage(string language)
        {
            if (!string.IsNullOrWhiteSpace(language))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            }

            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
        }

        #region Overrides
        /// <summary>
        /// Logging first (the log4net provider, the WPF, domain and task handlers), then the EyeX
        /// client environment and the Host that subclasses hand to their installers, and last the
        /// plug-in's installer (Tobii.EyeX.Interaction.Extensions2.dll beside the executing
        /// assembly, loaded only when signed with this assembly's key). Its registrations come
        /// before every installer a subclass adds after base.Configure(), so they are the bindings
        /// Windsor resolves for the contracts they cover.
        /// </summary>
        protected override void Configure()
        {
            base.Configure();

            // Must be registered before InitInternalLogging, which resolves ILoggerProvider from
            // the container.
            Container.Register(Component.For<ILoggerProvider>().ImplementedBy<Tobii.Experience.Logging.Log4NetLoggerFactory>());
            InitInternalLogging();
            Tobii.Tech.NETCommon.Logging.LoggingService.Init(new Tobii.Tech.NETCommon.Logging.Log4NetLoggerFactory());
            // Uses Application.Current, so a WPF Application must already exist when Configure
            // runs.
            AddFinalUnhandledExceptionHandlers();

            // Foundation log levels are cast through int, so the client and Interaction LogLevel
            // enums are matched by numeric value.
            _foundationEnvironment = Environment.Initialize(
                (level, scope, message) => LogFoundationMessage((Tobii.Interaction.Client.LogLevel)(int)level, scope, message));
            Host = new Tobii.Interaction.Host();

            Container.Install(ExtensionsInstallerProvider.GetInstaller(this));
        }

        protected override object GetInstance(Type service, string key)
        {
            // A non-empty key resolves the component registered under that name; a null or empty
            // key resolves by service type only.
            if (!string.IsNullOrEmpty(key))
            {
                return Container.Resolve(key, service);
            }

            return Container.Resolve(service);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return Container.ResolveAll(service).Cast<object>();
        }

        /// <summary>
        /// The container is disposed in its own try, so a failure there still lets the Host and
        /// environment be disposed. Host and environment share one try, so the environment is
        /// disposed only when Host.Dispose returns normally. ObjectLeakage results are logged as
        /// warnings and any other exception as an error; none escape.
        /// </summary>
        protected override void OnExit(object sender, EventArgs e)
        {
            try
            {
                Container.Dispose();
            }
            catch (Exception exception)
            {
                this.LogError("Exception when disposing container in OnExit", exception);
            }

            try
            {
                Host?.Dispose();
                _foundationEnvironment?.Dispose();
            }
            catch (Tobii.Interaction.Client.InteractionApiException ex) when (ex.Result == Tobii.Interaction.Framework.ResultCode.ObjectLeakage)
            {
                this.LogWarning("ObjectLeakage when disposing Host in OnExit", ex);
            }
            catch (Exception exception)
            {
                this.LogError("Exception in OnExit when disposing Host", exception);
            }
        }
        #endregion  // Overrides

        /// <summary>
        /// A null identifier uses the mutex's default name. The mutex created on this call stays in
        /// _singleInstanceMutex, so later instances keep seeing it until Dispose.
        /// </summary>
        protected bool IsOnlyRunningInstanceOfApplication(string applicationIdentifier = null)
        {
            if (applicationIdentifier != null)
            {
                _singleInstanceMutex = new SingleInstanceApplicationMutex(applicationIdentifier);
            }
            else
            {
                // Standard mutex name
                _singleInstanceMutex = new SingleInstanceApplicationMutex();
            }

            return _singleInstanceMutex.IsFirstInstance;
        }

        private void InitInternalLogging()
        {
            LoggingHelper.Init(Container.Resolve<ILoggerProvider>());
            LoggingHelper.AddWpfHandler(Application);
            LoggingHelper.AddDomainUnhandledExceptionHandler();
            LoggingHelper.AddUnobservedTaskExceptionHandler();
        }

        private void AddFinalUnhandledExceptionHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException +=
                (sender, args) =>
                {
                    var exception = (Exception)args.ExceptionObject;
                    this.LogError("UnhandledException caught:", exception);
                };

            // Setting Handled to true on every UI-thread exception keeps the dispatcher running,
            // so these exceptions are logged but never end the process.
            System.Windows.Application.Current.DispatcherUnhandledException +=
                (sender, args) =>
                {
                    if (args.Exception != null)
                    {
                        this.LogError("DispatcherUnhandledException caught:", args.Exception);
                    }

                    // Keep running if some gigantic exception handling mechanisms does not handle this exception.
                    args.Handled = true;
                };

            // The exception is only logged; SetObserved is not called here.
            TaskScheduler.UnobservedTaskException +=
                (sender, args) =>
                {
                    if (args.Exception != null)
                    {
                        this.LogError("UnobservedTaskException caught:", args.Exception);
                    }
                };
        }

        #region IDisposable support        
        ~ApplicationBootstrapper()
        {
            Dispose(false);
        }

        [DebuggerStepThrough]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposingManagedResources)
        {
            // CompareExchange lets only the first caller, Dispose or the finalizer, do the work,
            // even if both run at the same time.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
                return;

            // False only on the finalizer path, where other managed objects may already be
            // finalized.
            if (isDisposingManagedResources)
            {
                DisposeManagedResources();
            }

            DisposeNativeResources();
        }

        protected virtual void DisposeManagedResources()
        {
            _singleInstanceMutex?.Dispose();
        }

        /// <summary>
        /// Empty hook for subclasses; it runs on both the Dispose path and the finalizer path.
        /// </summary>
        protected virtual void DisposeNativeResources()
        {
        }
        #endregion IDisposable support

        private void LogFoundationMessage(Tobii.Interaction.Client.LogLevel level, string scope, string message)
        {
            // Messages below Warning are dropped; Warning and above are all logged at warning
            // level, with the level and scope in the text.
            if (level >= Tobii.Interaction.Client.LogLevel.Warning)
            {
                _foundationEnvironment.LogWarning($"Foundation {level} in {scope}: {message}");
            }
        }
    }
}
