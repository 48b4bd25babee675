using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Castle.DynamicProxy;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.ModelBuilder;
using Castle.MicroKernel.ModelBuilder.Inspectors;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers;
using Tobii.EyeX.Interaction.Bootstrapping;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Streaming.Api;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.EyeX.Interaction.Tests
{
    /// <summary>
    /// The container EyeXInteractionBootstrapper.Configure builds, without the WPF Application:
    /// the core installer's registrations that need it (dispatcher, settings, toggler, constraint
    /// manager, eye-tracking state) are set here, every other service the core would give is an
    /// empty stand-in, and then the installers Configure lists are installed in its order.
    /// </summary>
    internal sealed class AppUnderTest
    {
        public readonly ApplicationContainer Container = new ApplicationContainer();
        public readonly InMemorySettingsProvider Store = new InMemorySettingsProvider();
        public readonly EyeTracking EyeTracking = new EyeTracking();
        public readonly Lens Lens = new Lens();

        public AppUnderTest()
        {
            var settings = new UserSettings(new Providers(Store));
            SkipClassesMonoCannotLoad(Container);
            Container.Register(Component.For<ILazyComponentLoader>().Instance(new EmptyStandIns()));
            Container.Register(
                // The streaming API's feature surface, internal part included (foveated privacy).
                Component.For<IFeatureApi>().Instance(new FeatureApi(Lens)),
                Component.For<Dispatcher>().Instance(Dispatcher.CurrentDispatcher),
                Component.For<IUserSettings, IExtendedSettings>().Instance(settings),
                Component.For<ITimestamper>().ImplementedBy<Timestamper>(),
                Component.For<ITimeProvider>().ImplementedBy<DefaultTimeProvider>(),
                Component.For<IAvailabilityController>().ImplementedBy<AvailabilityController>(),
                Component.For<IConstraintFactoryManager>().Instance(new EyeTrackingConstraintsOnly(new ContainerConstraintFactoryManager(Container))),
                Component.For<IFeatureToggler>().ImplementedBy<FeatureToggler>(),
                Component.For<IConnectionStateProvider, ITrackingDeviceStatusProvider>().Instance(EyeTracking));

            Container.Install(new FoundationInstaller(new Tobii.Interaction.Host()));
            Container.Install(new EyeXInteractionInstaller());
            Container.Install(new CoreConstraintsFactoriesInstaller());
            Container.Install(new FoundationConstraintsFactoriesInstaller());
            Container.Install(new StatisticsInstaller());
            Container.Resolve<LastConnectedDeviceStorage>();
        }

        /// <summary>
        /// Mono has no PresentationFramework: a class holding WPF types (Pointers' WindowMover)
        /// cannot be inspected; it is registered all the same, to be built only where WPF is.
        /// </summary>
        internal static void SkipClassesMonoCannotLoad(ApplicationContainer container)
        {
            var builder = container.Kernel.ComponentModelBuilder;
            foreach (var contributor in builder.Contributors.ToList())
            {
                builder.RemoveContributor(contributor);
                builder.AddContributor(new UnlessUnloadable(contributor));
            }
        }

        private sealed class UnlessUnloadable : IContributeComponentModelConstruction
        {
            private readonly IContributeComponentModelConstruction _inner;
            public UnlessUnloadable(IContributeComponentModelConstruction inner) { _inner = inner; }

            public void ProcessModel(IKernel kernel, ComponentModel model)
            {
                try
                {
                    _inner.ProcessModel(kernel, model);
                }
                catch (TypeLoadException)
                {
                    model.CustomComponentActivator = typeof(NotBuiltHere);
                }
            }
        }

        private sealed class NotBuiltHere : AbstractComponentActivator
        {
            public NotBuiltHere(ComponentModel model, IKernelInternal kernel, ComponentInstanceDelegate onCreation, ComponentInstanceDelegate onDestruction)
                : base(model, kernel, onCreation, onDestruction)
            {
            }

            protected override object InternalCreate(CreationContext context) => throw new NotSupportedException($"{Model.Implementation} holds WPF types");
            protected override void InternalDestroy(object instance) { }
        }


        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider _store;
            public Providers(ISettingsProvider store) { _store = store; }
            public ISettingsProvider[] CreatePrioritizedProviders() => new[] { _store };
        }
    }

    /// <summary>
    /// The streaming API's privacy lens.
    /// </summary>
    internal sealed class Lens : IFoveatedPrivacyFeature
    {
        public bool Shown { get; private set; }
        public bool Available => true;
        public event EventHandler<bool> AvailabilityChanged { add { } remove { } }
        public Task Start() { Shown = true; return Task.CompletedTask; }
        public Task Stop() { Shown = false; return Task.CompletedTask; }
        public Task UpdateSettings(FoveatedPrivacyFeatureSettings settings) => Task.CompletedTask;
        public void Dispose() { }
    }

    /// <summary>
    /// The streaming API's features: the lens, the others empty.
    /// </summary>
    internal sealed class FeatureApi : IInternalFeatureApi
    {
        public FeatureApi(IFoveatedPrivacyFeature lens) { FoveatedPrivacyFeature = lens; }
        public IFoveatedPrivacyFeature FoveatedPrivacyFeature { get; }
        public IDimFeature DimFeature { get; } = (IDimFeature)EmptyStandIns.Create(typeof(IDimFeature));
        public IPrivacyFeature PrivacyFeature { get; } = (IPrivacyFeature)EmptyStandIns.Create(typeof(IPrivacyFeature));
        public IVirtualCameraFeature VirtualCameraFeature { get; } = (IVirtualCameraFeature)EmptyStandIns.Create(typeof(IVirtualCameraFeature));
        public IFaceIdEnrollmentHandler FaceIdEnrollmentHandler { get; } = (IFaceIdEnrollmentHandler)EmptyStandIns.Create(typeof(IFaceIdEnrollmentHandler));
    }

    /// <summary>
    /// The eye tracker's connection and status, as the engine would report them.
    /// </summary>
    internal sealed class EyeTracking : IConnectionStateProvider, ITrackingDeviceStatusProvider
    {
        public bool Connected { get; set; }
        public EyeTrackingDeviceStatus? EyeTrackingDeviceStatus => Connected ? Tobii.Interaction.Framework.EyeTrackingDeviceStatus.Tracking : Tobii.Interaction.Framework.EyeTrackingDeviceStatus.DeviceNotConnected;
        public bool? EyeTrackingEnabledState => Connected;
        public event EventHandler ConnectionStateChanged { add { } remove { } }
        public event EventHandler EyeTrackingDeviceStatusChanged { add { } remove { } }
        public event EventHandler EyeTrackingEnabledStateChanged { add { } remove { } }
    }

    /// <summary>
    /// The tracking-device status constraint comes from the container's real factory; the other
    /// constraints (licence, display, Windows version ...) hold.
    /// </summary>
    internal sealed class EyeTrackingConstraintsOnly : IConstraintFactoryManager
    {
        private readonly IConstraintFactoryManager _container;
        public EyeTrackingConstraintsOnly(IConstraintFactoryManager container) { _container = container; }

        public void RegisterFactoryForAttribute<T>(IConstraintFactory<T> constraintFactory) where T : ConstraintAttribute
        {
        }

        public IConstraint GetConstraint<T>(T constraintAttribute) where T : ConstraintAttribute
        {
            return constraintAttribute is TrackingDeviceStatusConstraintAttribute
                ? _container.GetConstraint(constraintAttribute)
                : new Holds();
        }

        private sealed class Holds : IConstraint
        {
            public ConstraintLevel ConstraintLevel => ConstraintLevel.Enabled;
            public bool IsPermanent => true;
            public event EventHandler ConstraintLevelChanged { add { } remove { } }
        }
    }

    /// <summary>
    /// An empty stand-in for any interface nothing registers: calls do nothing and return
    /// defaults (completed tasks, further empty stand-ins for interfaces).
    /// </summary>
    internal sealed class EmptyStandIns : ILazyComponentLoader
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public IRegistration Load(string name, Type service, IDictionary arguments)
        {
            if (service == null || service.IsGenericTypeDefinition)
            {
                return null;
            }

            if (!service.IsInterface)
            {
                // A class the core installer registers as itself (CursorConcealManager,
                // AggregatedAcquisitionProfile ...).
                return service.IsClass && !service.IsAbstract && service.Namespace?.StartsWith("Tobii.") == true
                    ? Component.For(service)
                    : null;
            }

            return Component.For(service).Instance(Create(service));
        }

        public static object Create(Type service) => Generator.CreateInterfaceProxyWithoutTarget(service, new Empty());

        private sealed class Empty : IInterceptor
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            public void Intercept(IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                var key = invocation.Method.Name;
                if (_values.TryGetValue(key, out var value))
                {
                    invocation.ReturnValue = value;
                    return;
                }

                if (type == typeof(Task))
                {
                    value = Task.CompletedTask;
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GetGenericArguments()[0];
                    value = typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                        .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
                }
                else if (type.IsInterface)
                {
                    value = Create(type);
                }
                else if (type.IsValueType && type != typeof(void))
                {
                    value = Activator.CreateInstance(type);
                }

                _values[key] = value;
                invocation.ReturnValue = value;
            }
        }
    }
}
