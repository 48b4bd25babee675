/*
 * Connects the engine's state manager to its backing stores and state providers. Build registers
 * pieces in a fixed order: the common settings store (the "global" and "features" paths, merged
 * with the default settings file); a provider that exposes the configuration bag under
 * "engineConfig"; the user, tracking-spaces and interaction-framework-module stores; an optional
 * debug store; container-resolved providers; and the component state manager. After all of these
 * it sets "signal.statemanager.done". Each JSON store is registered as both provider and observer
 * and is kept in a field, so disposal can release it. Build depends on Composition already being
 * initialized, because several steps resolve services from the container.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using DisposeHelper = Tobii.Configuration.Common.Utils.DisposeHelper;
using Tobii.EyeX.Brokering;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Core;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Server.Common;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Engine
{
   internal sealed class StateFrameworkHandler : DisposableBase
   {
      /// <summary>
      /// Serves read-only state from a property bag under a single root path; Dispose is empty.
      /// </summary>
      private class EngineConfigurationStateProvider : IStateProvider
      {
         private readonly IStateBag _bag;
         public EngineConfigurationStateProvider(IPropertyBag configurationBag, string path)
         {
            // The state bag is created once here, and every later GetState call reads nodes from
            // it.
            _bag = StateBag.CreateForValue(path, configurationBag);
            ProvidesPaths = new[] {new PropertyPath(path) };
         }

         public Task<IStateBag> GetState(PropertyPath pathToState)
         {
            // Returns an already-completed task, so callers awaiting it never yield.
            return System.Threading.Tasks.Task.FromResult(_bag.GetNode(pathToState));
         }

         public void Dispose()
         {
         }

         public IEnumerable<PropertyPath> ProvidesPaths { get; private set; }

      }

      public StateFrameworkHandler(IStateManager stateManager)
      {
         _stateManager = stateManager;
      }

      public void Build(IPropertyBag configurationBag, IEngineFilePaths settingsFilePaths)
      {
         this.LogDebug("Setting up STATEMANAGER");

         //engine.commonSettings.txt
         SetupSettingsStateStore(settingsFilePaths);

         _stateManager.AddProvider(new EngineConfigurationStateProvider(configurationBag, "engineConfig"));

         //engine.settings.txt
         SetupUserStateStore(settingsFilePaths);

         //engine.trackingSpaces.txt
         SetupTrackingSpaceStore(settingsFilePaths);

         //engine.interactionFrameworkModules.txt
         SetupInteractionFrameworkModulesStateStore(settingsFilePaths);

         //engine.debugSettings.txt (optional)
         BuildDebugSettingsStore(settingsFilePaths);

         SetupProviders();
         SetupComponentStateManager();

         _stateManager.SetStateValue("signal.statemanager.done", true);

         this.LogDebug(" DONE Setting up STATEMANAGER");
      }

      /// <summary>
      /// Returns true only when the debug settings file exists and a store was registered for it.
      /// Otherwise no store is created and the "debug" path has no file-backed provider.
      /// </summary>
      public bool BuildDebugSettingsStore(IEngineFilePaths settingsFilePaths)
      {
         if (File.Exists(settingsFilePaths.DebugSettingsFilePath) == true)
         {
            // engine.debugSettings.txt (optional)
            _debugStateStore = new SimpleJsonStateStore(settingsFilePaths.DebugSettingsFilePath, null, _stateManager);
            _debugStateStore.AddPath("debug");
            // The file is loaded before the store is registered with the state manager. The
            // tracking-spaces store below does these in the opposite order.
            _debugStateStore.Load();

            _stateManager.AddProvider(_debugStateStore);
            _stateManager.AddObserver(_debugStateStore);

            return true;
         }

         return false;
      }

      /// <summary>
      /// Releases all five stores and resets their fields before the base class finishes disposing.
      /// </summary>
      protected override void DisposeManagedResources()
      {
         DisposeHelper.DisposeAndReset(ref _settingsStateStore);
         DisposeHelper.DisposeAndReset(ref _userStateStore);
         DisposeHelper.DisposeAndReset(ref _debugStateStore);
         DisposeHelper.DisposeAndReset(ref _trackingSpacesStore);
         DisposeHelper.DisposeAndReset(ref _interactionFrameworkModulesStateStore);
         base.DisposeManagedResources();
      }

      private void SetupProviders()
      {
         _stateManager.AddProvider(Composition.ResolveInstance<EyeTrackingConfigurationProvider>());
         _stateManager.AddProvider(Composition.ResolveInstance<EyeTrackingInfoProvider>());
         _stateManager.AddProvider(Composition.ResolveInstance<EngineVersionProvider>());
         _stateManager.AddProvider(Composition.ResolveInstance<ClientsStateProvider>());
         _stateManager.AddProvider(Composition.ResolveInstance<IActiveConfigurationToolsStateProvider>());
         _stateManager.AddProvider(Composition.ResolveInstance<CapabilitiesProvider>());
      }

      private void SetupComponentStateManager()
      {
         // The component manager is both a provider and an observer, and it must be registered
         // with the state manager before components are attached to it.
         var stateComponentManager = Composition.ResolveInstance<IStateComponentManager>();
         _stateManager.AddProvider(stateComponentManager);
         _stateManager.AddObserver(stateComponentManager);

         // ResolveAll returns every registration of each interface; each one is then registered
         // with the component manager in that order.
         var stateProviders = Composition.Container.ResolveAll<ICompetingStateProvider>();
         var stateObservers = Composition.Container.ResolveAll<ICompetingStateObserver>();
         var rankedResourceComponents = Composition.Container.ResolveAll<IRankedResourceComponent>();

         foreach (var stateProvider in stateProviders)
         {
            stateComponentManager.RegisterProviderComponent(stateProvider);
         }

         foreach (var stateObserver in stateObservers)
         {
            stateComponentManager.RegisterObserverComponent(stateObserver);
         }

         foreach (var resourceComponent in rankedResourceComponents)
         {
            stateComponentManager.RegisterResourceComponent(resourceComponent);
         }
      }

      private void SetupInteractionFrameworkModulesStateStore(IEngineFilePaths settingsFilePaths)
      {
         // This store, like the common settings store, is built with a default file and loaded
         // with MergeLoad. The others are built with null and loaded with Load.
         _interactionFrameworkModulesStateStore = new SimpleJsonStateStore(settingsFilePaths.InteractionFrameworkModulesFilePath, settingsFilePaths.DefaultInteractionFrameworkModulesFilePath, _stateManager);
         _interactionFrameworkModulesStateStore.AddPath("user.interactionFramework.modules");
         _interactionFrameworkModulesStateStore.MergeLoad();

         _stateManager.AddProvider(_interactionFrameworkModulesStateStore);
         _stateManager.AddObserver(_interactionFrameworkModulesStateStore);
      }

      private void SetupTrackingSpaceStore(IEngineFilePaths settingsFilePaths)
      {
         // The tracking-spaces store has no default file, so an empty JSON file is created first
         // when none exists.
         SimpleJsonStateStore.CreateEmptyJsonFileIfPathNotExists(settingsFilePaths.TrackingSpacesFilePath);

         _trackingSpacesStore = new SimpleJsonStateStore(settingsFilePaths.TrackingSpacesFilePath, null, _stateManager);
         _trackingSpacesStore.AddPath("global.trackingSpaces");
         _stateManager.AddProvider(_trackingSpacesStore);
         _stateManager.AddObserver(_trackingSpacesStore);
         _trackingSpacesStore.Load();
      }

      private void SetupUserStateStore(IEngineFilePaths settingsFilePaths)
      {
         _userStateStore = new SimpleJsonStateStore(settingsFilePaths.UserSettingsFilePath, null, _stateManager);
         _userStateStore.AddPath("user");
         _userStateStore.Load();

         _stateManager.AddProvider(_userStateStore);
         _stateManager.AddObserver(_userStateStore);
      }

      private void SetupSettingsStateStore(IEngineFilePaths settingsFilePaths)
      {
         // One store serves both the "global" and "features" paths from the same file.
         _settingsStateStore = new SimpleJsonStateStore(settingsFilePaths.CommonSettingsFilePath, settingsFilePaths.DefaultSettingsFilePath, _stateManager);
         _settingsStateStore.AddPath("global");
         _settingsStateStore.AddPath("features");
         _settingsStateStore.MergeLoad();

         _stateManager.AddProvider(_settingsStateStore);
         _stateManager.AddObserver(_settingsStateStore);
      }

      private SimpleJsonStateStore _settingsStateStore;
      private SimpleJsonStateStore _userStateStore;
      private SimpleJsonStateStore _trackingSpacesStore;
      private SimpleJsonStateStore _interactionFrameworkModulesStateStore;
      private SimpleJsonStateStore _debugStateStore;

      private readonly IStateManager _stateManager;
   }
}
