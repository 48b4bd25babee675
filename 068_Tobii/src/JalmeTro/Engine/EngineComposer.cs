/*
 * Registers the engine's services with a Microsoft dependency-injection service collection, then
 * builds, starts and later tears down the engine. A host first calls ConfigureCatalog to fill the
 * collection, and then calls CreateEngine. CreateEngine migrates engine file paths and runs Setup,
 * which resolves the configuration provider and the state manager and subscribes to their events.
 * It then resolves EngineComponent and starts it. Disposal undoes the event subscriptions and
 * releases the state framework handler and the consent observer created during Setup.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Logging.Statistics;
using DisposeHelper = Tobii.Configuration.Common.Utils.DisposeHelper;
using Tobii.EyeX.Brokering;
using Tobii.EyeX.Brokering.Agents;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Communication.NamedPipes;
using Tobii.EyeX.Brokering.Diagnostics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Components.Moonshot;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Config;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Core;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.Core.Nodes.Diagnostics;
using Tobii.EyeX.Core.RegistryRead;
using Tobii.EyeX.Core.RegistryWrite;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Mediation;
using Tobii.EyeX.Server.Common;
using Tobii.EyeX.World;
using Tobii.EyeX.Engine;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Registry.Driver;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Engine
{
	/// <summary>
	/// Owns the configuration bag and file paths for the engine's lifetime. The fields below stay
	/// null until Setup runs, so disposing before CreateEngine only touches what exists.
	/// </summary>
	public class EngineComposer : DisposableBase
	{
		/// <summary>
		/// Read both in ConfigureCatalog, for the mouse-emulation switch, and in
		/// SetupStateFramework, where it is passed to the state framework build.
		/// </summary>
		private readonly IPropertyBag _configurationBag;
		/// <summary>
		/// Filled by SetupStateFramework and shared with the handler built from it.
		/// </summary>
		private IStateManager _stateManager;
		private StateFrameworkHandler _stateFrameworkHandler;
		/// <summary>
		/// Kept so DisposeManagedResources can remove the two handlers that
		/// SetupConfigurationProvider attaches; the null check there covers disposal before Setup.
		/// </summary>
		private IConfigurationProvider _configurationProvider;
		/// <summary>
		/// These three are resolved in Setup and held here for the composer's lifetime; of them,
		/// only the consent observer is disposed by this class.
		/// </summary>
		private RegistryReadingServiceProvider _registryReadingServiceProvider;
		private RegistryWritingServiceProvider _registryWritingServiceProvider;
		private StatisticsConsentObserver _statisticsConsentObserver;

		public IEngineFilePaths SettingsFilePaths { get; }
		
		/// <summary>
		/// Only stores its arguments; nothing is resolved or built until ConfigureCatalog and
		/// CreateEngine are called.
		/// </summary>
		public EngineComposer(IPropertyBag configurationBag, IEngineFilePaths engineFilePaths)
		{
			_configurationBag = configurationBag;
			SettingsFilePaths = engineFilePaths;
		}

		/// <summary>
		/// Mixes TryAddSingleton, which keeps any registration already present for that service
		/// type, with AddSingleton, which always appends. An override that registers a service
		/// before calling this base method keeps its own implementation only where TryAdd is used.
		/// </summary>
		public virtual void ConfigureCatalog(IServiceCollection serviceCollection)
		{
			// Device communication
			if (_configurationBag.GetValueOrDefault<bool>("JalmeTro_EmulateEyeTrackerUsingMouse"))
			{
				this.LogInfo("EyeTracker is emulated using the mouse");
				// TryAdd, so an IEyeTrackingHost registered earlier in the collection wins over
				// the mouse emulator.
				serviceCollection.TryAddSingleton<IEyeTrackingHost, MouseEyeTrackerEmulator>();
			}

			// Config and StateManagement
			serviceCollection.TryAddSingleton<IConfigurationProvider, ConfigurationProvider>();
			serviceCollection.TryAddSingleton<IStateManager, StateManager>();

			// Common
			serviceCollection.AddSingleton<IInstrumentation, WindowsInstrumentation>();
			serviceCollection.AddSingleton<EyeTrackingConfigurationProvider>();
			// The interface is forwarded to the concrete singleton, so both resolve to one
			// EyeTrackingConfigurationProvider instance.
			serviceCollection.AddSingleton<IEyeTrackingScreenBoundsProvider>(s => s.GetRequiredService<EyeTrackingConfigurationProvider>());

			// StateServices/Components
			serviceCollection.AddSingleton<StateComponentManager>();
			// StateComponentManager serves three service types through forwarding: the concrete
			// type, IStateComponentManager and IStateGetter all return the same object.
			serviceCollection.AddSingleton<IStateComponentManager>(s => s.GetRequiredService<StateComponentManager>());
			serviceCollection.AddSingleton<IStateGetter>(s => s.GetRequiredService<StateComponentManager>());

			// EyeTracking Stuff
			serviceCollection.AddSingleton<IEyeTrackingEngineFactory, EyeTrackingEngineFactory>();
			serviceCollection.AddSingleton<IDeviceManager, DeviceManager>();
			serviceCollection.AddSingleton<IStreamEngineEyeTrackerFactory, DefaultStreamEngineEyeTrackerFactory>();
			serviceCollection.AddSingleton<IConfigurableEyeTrackerFactory, DefaultConfigurableEyeTrackerFactory>();
			serviceCollection.AddSingleton<ILastConnectedTrackerManager, LastConnectedTrackerManager>();
			serviceCollection.AddSingleton<ITrackerComponentFactory, TrackerComponentFactory>();
			serviceCollection.AddSingleton<IFirmwareUpgradeStateSignaller, FirmwareUpgradeStateSignaller>();
			serviceCollection.AddSingleton<ILowLevelDeviceManager, LowLevelDeviceManager>();
			serviceCollection.AddSingleton<IDeviceStreamStateInfo, DeviceStreamStateInfo>();
			serviceCollection.TryAddSingleton<IMonitorInfoProvider, MonitorInfoProvider>();

			// Devices
			serviceCollection.AddSingleton<ILastConnectedTrackerManager, LastConnectedTrackerManager>();

			// Hosting
			serviceCollection.AddSingleton<IHostFactory, HostFactory>();

			// Foundation services
			serviceCollection.AddSingleton<IRegistryReader, RegistryReader>();
			serviceCollection.AddSingleton<IRegistryWriter, RegistryWriter>();
			serviceCollection.AddSingleton<IUserSettings, UserSettings>();
			serviceCollection.AddSingleton<IUserSessionWatcher, UserSessionWatcher>();

			serviceCollection.TryAddSingleton<IEyeTrackingHostManager, EyeTrackingHostManager>();

			serviceCollection.TryAddSingleton<IWindowManager, Win32CachedWindowManager>();

			serviceCollection.AddSingleton<ILicenseInfoProvider, LicenseInfoProvider>();
			serviceCollection.AddSingleton<ITimeProvider, DefaultTimeProvider>();
			serviceCollection.AddSingleton<IRegistryHelper, RegistryHelper>();
			serviceCollection.AddSingleton<IDriverAccountProvider, DriverAccountProvider>();
			
			// Tobii.JalmeTro.Common.Statistics
			var statisticsRecorderAndConsentController = new StatisticsRecorderAndConsentController(new UsageStatisticsFactory(new AssemblyVersionProvider()));
			statisticsRecorderAndConsentController.Init("interaction.engine", new ProcessUserHelper(), "");
			// Registered as an existing instance, so the container hands out this exact object,
			// and the two interface registrations below forward to it.
			serviceCollection.AddSingleton(statisticsRecorderAndConsentController);
			serviceCollection.AddSingleton<IStatisticsRecorder>(s => s.GetRequiredService<StatisticsRecorderAndConsentController>());
			serviceCollection.AddSingleton<IStatisticsRecorderAndConsentController>(s => s.GetRequiredService<StatisticsRecorderAndConsentController>());
			serviceCollection.AddSingleton<StatisticRecorderWrapper>();

			serviceCollection.AddSingleton<RegistryReadingServiceProvider>();
			serviceCollection.AddSingleton<IConfigApplicationLauncher, ConfigApplicationLauncher>();
			serviceCollection.TryAddSingleton<IConfigApplicationManager, ConfigApplicationManager>();
			
			serviceCollection.AddSingleton<RegistryWritingServiceProvider>();


			serviceCollection.AddSingleton<StatisticsConsentObserver>();

			// Mediation
			serviceCollection.AddSingleton<IShotgunInfoProvider, TopLevelWindowManager>();
			serviceCollection.AddSingleton<Win32ProcessLocator>();
			serviceCollection.AddSingleton<ICachedWindowsLocator>(s => s.GetRequiredService<Win32ProcessLocator>());
			serviceCollection.AddSingleton<ITimestamper, Timestamper>();
			serviceCollection.AddSingleton<ISpaceChanger, SpaceChanger>();
			serviceCollection.AddSingleton<IConverter, Converter>();
			serviceCollection.AddSingleton<IProcessLocator>(s => s.GetRequiredService<Win32ProcessLocator>());

			// Brokering
			serviceCollection.AddSingleton<ClientAgentBroker>();
			serviceCollection.AddSingleton<Mediator>();
			serviceCollection.AddSingleton<GlobalInteractorCache>();
			serviceCollection.AddSingleton<WorldManager>();
			// Maps each of four concrete agent types to its registered singleton; for example,
			// passing typeof(Mediator) returns the same Mediator that IQueriedWindowIdsProvider
			// forwards to. TryAdd keeps a factory registered earlier for this delegate type.
			serviceCollection.TryAddSingleton<Func<Type, IInteractionAgent>>(s => type =>
			{
				if (typeof(ClientAgentBroker) == type)
				{
					return s.GetRequiredService<ClientAgentBroker>();
				}

				if (typeof(Mediator) == type)
				{
					return s.GetRequiredService<Mediator>();
				}

				if (typeof(GlobalInteractorCache) == type)
				{
					return s.GetRequiredService<GlobalInteractorCache>();
				}

				if (typeof(WorldManager) == type)
				{
					return s.GetRequiredService<WorldManager>();
				}

				// Any type outside the four checked above is rejected rather than resolved.
				throw new ArgumentException($"Type {type} could not be resolved");
			});
			serviceCollection.AddSingleton<IQueriedWindowIdsProvider>(s => s.GetRequiredService<Mediator>());

			serviceCollection.AddSingleton<IInteractorProvider>(s => s.GetRequiredService<GlobalInteractorCache>());

			serviceCollection.AddSingleton<IWorldInfoProvider>(s => s.GetRequiredService<WorldManager>());
			// IInteractorProvider now has two registrations. A single resolve returns the last
			// one, the WorldManager, while resolving IEnumerable<IInteractorProvider> yields the
			// GlobalInteractorCache and then the WorldManager.
			serviceCollection.AddSingleton<IInteractorProvider>(s => s.GetRequiredService<WorldManager>());
			serviceCollection.AddSingleton<IQueryTarget>(s => s.GetRequiredService<WorldManager>());
			serviceCollection.AddSingleton<IInteractionEventTarget>(s => s.GetRequiredService<WorldManager>());
			serviceCollection.AddSingleton<ClientAgentBroker>();

			serviceCollection.AddSingleton<DiagnosticsClientManager>();
			serviceCollection.AddSingleton<IClientManager, ClientManager>();

			serviceCollection.AddSingleton<IRawDataModule, RawDataModule>();
			serviceCollection.AddSingleton<IRawPresenceDataModule, RawPresenceDataModule>();
			serviceCollection.AddSingleton<IRawHeadPoseDataModule, RawHeadPoseDataModule>();
			serviceCollection.AddSingleton<IRecordAndReplayManager, RecordAndReplayController>();

			//Core
			serviceCollection.AddSingleton<EyeTrackingScreenManager>();
			serviceCollection.AddSingleton<EyeTrackingConfigurationObserver>();
			serviceCollection.AddSingleton<InternalAgentManager>();
			serviceCollection.AddSingleton<INodeGraph, NodeGraph>();
			serviceCollection.AddSingleton<ICommandManager, CommandManager>();
			serviceCollection.AddSingleton<IEyeTrackerToggle, EyeTrackerToggle>();
			serviceCollection.AddSingleton<EyeTrackingInfoProvider>();
			serviceCollection.AddSingleton<EngineVersionProvider>();
			serviceCollection.AddSingleton<ClientsStateProvider>();
			serviceCollection.AddSingleton<CapabilitiesProvider>();
			serviceCollection.AddSingleton<IActiveConfigurationToolsStateProvider, ActiveConfigurationToolsStateProvider>();

			//Bounds Converter
			serviceCollection.AddSingleton<IBoundsConverter, RectangularBoundsConverterBase>();
			serviceCollection.AddSingleton<IBoundsConverter, NoneBoundsConverterBase>();

			// EyeTracking state services
			serviceCollection.AddSingleton<ICompetingStateProvider, FallbackMappingDataComponent>();
			// Each AddSingleton<I, T> line builds its own instance. The provider and observer
			// registrations of FallbackTrackerStateComponent therefore forward to one concrete
			// singleton.
			serviceCollection.AddSingleton<FallbackTrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider>(s => s.GetRequiredService<FallbackTrackerStateComponent>());
			serviceCollection.AddSingleton<ICompetingStateObserver>(s => s.GetRequiredService<FallbackTrackerStateComponent>());
			// Each ICompetingStateProvider line appends another provider. A consumer of
			// IEnumerable<ICompetingStateProvider> receives them all, in the order listed.
			serviceCollection.AddSingleton<ICompetingStateProvider, FallbackTrackerToScreenAngleComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, ForcedScreenPlaneForTracker>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GenericEtSimulatorTrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GenericG6TrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GenericG7TrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GenericH5TrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GenericHmdTrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GenericMachineInfoStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GenericPrSimulatorTrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, LiteTrackerStateComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, ScreenPlaneForBuilltInScreenAndTrackerCombination>();
			serviceCollection.AddSingleton<ICompetingStateProvider, ScreenPlaneForMachineAndTrackerCombination>();
			serviceCollection.AddSingleton<ICompetingStateProvider, ScreenPlaneForMachineAndTrackerCombinationWithDynamicAngle>();
			serviceCollection.AddSingleton<ICompetingStateProvider, ScreenPlaneForSelectedMonitor>();
			serviceCollection.AddSingleton<ICompetingStateProvider, ScreenPlaneForSelectedMonitorForAware>();
			serviceCollection.AddSingleton<ICompetingStateProvider, FallbackTrackerStateValidationComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, LovelandTrackerStateValidationComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, HeadMountedDisplayTrackerStateValidationComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, UserProfileComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, FallbackCapabilityValidationComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, GazeCapabilityValidationComponent>();
			serviceCollection.AddSingleton<ICompetingStateProvider, FallbackMachineInfoStateComponent>();
			// Registered only as an observer, alongside FallbackTrackerStateComponent's observer
			// forwarding above.
			serviceCollection.AddSingleton<ICompetingStateObserver, Cassini17PowerCycleStateComponent>();


			serviceCollection.AddSingleton<IClientConnector, NamedPipeClientConnector>();
			serviceCollection.AddSingleton<InteractionEngine>();
			serviceCollection.AddSingleton<EngineComponent>();
		}

		/// <summary>
		/// The order is fixed. File paths are migrated first, then Setup resolves and wires the
		/// configuration provider and builds the state framework, and only after that is the engine
		/// resolved and started. The started component is returned to the caller.
		/// </summary>
		public virtual EngineComponent CreateEngine()
		{
			// Runs before anything reads settings files, so components created afterwards see the
			// migrated paths.
			EngineFilePathsBase.Migrate(new LegacyEngineFilePaths(), new CurrentEngineFilePaths());

			this.LogInfo("Setting up container");
			Setup();

			this.LogInfo("Creating Engine");
			// Relies on Setup having run, so the configuration provider's log and error events
			// already have handlers while the engine is being built.
			var engine = Composition.ResolveInstance<EngineComponent>();

			this.LogInfo("Starting Engine");
			// The engine is started here before being returned, so callers receive a running
			// component.
			engine.Start();

			this.LogInfo("Engine started");
			return engine;
		}

		/// <summary>
		/// Virtual, so an override can change this sequence; the configuration provider is set up
		/// before the state framework.
		/// </summary>
		protected virtual void Setup()
		{
			SetupConfigurationProvider();
			SetupStateFramework();

			// Resolving these here creates them during Setup and keeps references to them in
			// fields.
			_registryReadingServiceProvider = Composition.ResolveInstance<RegistryReadingServiceProvider>();
			_registryWritingServiceProvider = Composition.ResolveInstance<RegistryWritingServiceProvider>();
			_statisticsConsentObserver = Composition.ResolveInstance<StatisticsConsentObserver>();
		}

		/// <summary>
		/// Attaches two handlers to the provider's events; DisposeManagedResources detaches the
		/// same two methods.
		/// </summary>
		private void SetupConfigurationProvider()
		{
			_configurationProvider = Composition.ResolveInstance<IConfigurationProvider>();
			this.LogInfo("Setting up configuration provider to log messages");
			_configurationProvider.ConfigurationLogMessage += ConfigurationProviderOnConfigurationLogMessage;
			_configurationProvider.ConfigurationChangedError += ConfigurationProviderOnConfigurationChangedError;
		}

		/// <summary>
		/// Virtual, so an override can replace how the state manager is obtained or how the handler
		/// is built.
		/// </summary>
		protected virtual void SetupStateFramework()
		{
			_stateManager = Composition.ResolveInstance<IStateManager>();

			_stateFrameworkHandler = new StateFrameworkHandler(_stateManager);
			// Uses the configuration bag and settings paths supplied to the constructor.
			_stateFrameworkHandler.Build(_configurationBag, SettingsFilePaths);
		}

		/// <summary>
		/// Releases resources in a fixed order: the state framework handler, then the configuration
		/// provider's event subscriptions, then the consent observer, then the base class.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			// Disposes the handler and resets the field, so a second disposal finds nothing left
			// to release.
			DisposeHelper.DisposeAndReset(ref _stateFrameworkHandler);
			// This stays null if Setup never ran, and then there is nothing to unsubscribe.
			if (_configurationProvider != null)
			{
				_configurationProvider.ConfigurationLogMessage -= ConfigurationProviderOnConfigurationLogMessage;
				_configurationProvider.ConfigurationChangedError -= ConfigurationProviderOnConfigurationChangedError;
			}
			// The null-conditional covers disposal before Setup has resolved the observer.
			_statisticsConsentObserver?.Dispose();
			base.DisposeManagedResources();
		}

		/// <summary>
		/// Turns a configuration change failure into a warning log entry that carries the error
		/// code.
		/// </summary>
		private void ConfigurationProviderOnConfigurationChangedError(object sender, ConfigurationChangedErrorEventArgs configurationChangedErrorEventArgs)
		{
			this.LogWarning("Configuration changed error received " + configurationChangedErrorEventArgs.ErrorCode);
		}

		/// <summary>
		/// Forwards each configuration message to the composer's log at the matching level.
		/// </summary>
		private void ConfigurationProviderOnConfigurationLogMessage(object sender, ConfigurationLogEventArgs configurationLogEventArgs)
		{
			// Only Error, Warning and Info are mapped; a message with any other LogType value is
			// not logged.
			switch (configurationLogEventArgs.LogType)
			{
				case LogType.Error:
					this.LogError(configurationLogEventArgs.Message);
					break;
				case LogType.Warning:
					this.LogWarning(configurationLogEventArgs.Message);
					break;
				case LogType.Info:
					this.LogInfo(configurationLogEventArgs.Message);
					break;
			}
		}
	}
}
