using System;
using System.IO;
using Microsoft.Win32;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using Tobii.StreamEngine.Simulation;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Registry.Driver;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.EyeTracking.Tests
{
    /// <summary>
    /// The device layer joined as the engine's composer joins it, over the stream library stand-in's simulated tracker
    /// and the TetConfig stand-in (a store of its own in a fresh folder).
    /// </summary>
    internal sealed class EyeTrackingLayer : IDisposable
    {
        private readonly string _store = Path.Combine(Path.GetTempPath(), "020-tests-" + Guid.NewGuid().ToString("N"));

        public readonly StateManager StateManager;
        public readonly StateComponentManager Components;
        public readonly ConfigurationProvider Configuration;
        public readonly EyeTrackingHostManager HostManager;
        public readonly DeviceManager DeviceManager;
        public readonly EyeTrackingEnabler Enabler;
        public readonly DeviceStreamStateInfo StreamState = new DeviceStreamStateInfo();

        public EyeTrackingLayer(Action<EyeTrackingLayer> registerComponents = null)
        {
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", _store);
            Directory.CreateDirectory(_store);
            // The user's eye tracking setting is kept in the registry: each layer starts from the default.
            new UserSettings().DeleteSetting(RegistryHive.LocalMachine, RegistryKeys.PerUserEyeXRegistryRoot, "EyeTrackingEnabled");
            StateManager = new StateManager(new WindowsInstrumentation());
            var stores = new SimpleInMemoryStateStore(StateManager, false);
            foreach (var root in new[] { "global", "features", "user", "signal", "debug" })
            {
                stores.AddPath(root);
            }
            StateManager.AddProvider(stores);
            StateManager.AddObserver(stores);

            Components = new StateComponentManager(StateManager);
            StateManager.AddProvider(Components);
            StateManager.AddObserver(Components);
            var fallbackTracker = new FallbackTrackerStateComponent();
            Components.RegisterProviderComponent(fallbackTracker);
            Components.RegisterObserverComponent(fallbackTracker);
            Components.RegisterProviderComponent(new FallbackTrackerStateValidationComponent(StateManager, Components));
            Components.RegisterProviderComponent(new FallbackCapabilityValidationComponent(StateManager));
            Components.RegisterProviderComponent(new FallbackMappingDataComponent());
            registerComponents?.Invoke(this);

            Configuration = new ConfigurationProvider();
            var monitors = new MonitorInfoProvider();
            var registry = new RegistryHelper();
            var drivers = new DriverAccountProvider(registry);
            var timeProvider = new DefaultTimeProvider();
            var streamEngine = new DefaultStreamEngineEyeTrackerFactory();
            var trackers = new DefaultConfigurableEyeTrackerFactory(streamEngine, drivers, StreamState, timeProvider);
            DeviceManager = new DeviceManager(StateManager, Components, Configuration, streamEngine, trackers,
                new LastConnectedTrackerManager(StateManager), new TrackerComponentFactory(StateManager, Components),
                new FirmwareUpgradeStateSignaller(StateManager), new LowLevelDeviceManager(streamEngine));
            var engines = new EyeTrackingEngineFactory(StateManager, Configuration, trackers, monitors, new LicenseInfoProvider());
            HostManager = new EyeTrackingHostManager(StateManager, Components, Configuration, engines, DeviceManager,
                new HostFactory(StateManager, Components, monitors), monitors, timeProvider);
            Enabler = new EyeTrackingEnabler(StateManager, HostManager, new UserSettings(), registry,
                new EyeTrackerToggle(StateManager, Components, drivers));
        }

        /// <summary>
        /// What the engine signals once its state framework is built and it starts: device discovery begins.
        /// </summary>
        public void Start()
        {
            StateManager.SetStateValue("signal.statemanager.done", true);
            StateManager.SetStateValue("signal.engine.internal.starting", true);
        }

        /// <summary>
        /// Describes one of the machine's monitors to the TetConfig stand-in (its files), built in unless removable.
        /// </summary>
        public void AddMonitor(string displayDevice, string monitorDevice, string instanceId, string screenBounds, bool removable)
        {
            File.AppendAllText(Path.Combine(_store, "display_devices"), displayDevice + "\n");
            File.AppendAllText(Path.Combine(_store, FileName("monitors." + displayDevice)), monitorDevice + "\n");
            File.WriteAllText(Path.Combine(_store, FileName("instance_id." + monitorDevice)), instanceId);
            File.WriteAllText(Path.Combine(_store, FileName("screen_bounds." + instanceId)), screenBounds);
            if (removable) File.WriteAllText(Path.Combine(_store, FileName("removable." + instanceId)), "1");
        }

        private static string FileName(string name)
        {
            var chars = name.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (!char.IsLetterOrDigit(chars[i]) && chars[i] != '.' && chars[i] != '-' && chars[i] != '_') chars[i] = '_';
            }
            return new string(chars);
        }

        public void Dispose()
        {
            HostManager.Dispose();
            Configuration.Dispose();
            if (Directory.Exists(_store)) Directory.Delete(_store, true);
        }

        /// <summary>
        /// Gives the simulated tracker a display area, as a configured tracker has.
        /// </summary>
        public static void SetTrackerDisplayArea(tobii_display_area_t area)
        {
            EyeTrackerFactory.Init();
            var tracker = EyeTrackerFactory.Create(SimulatedEyeTracker.Url);
            try
            {
                Interop.tobii_set_display_area(tracker.Context, ref area);
            }
            finally
            {
                tracker.Dispose();
                EyeTrackerFactory.Terminate();
            }
        }

        public static tobii_display_area_t DisplayArea(float left, float right, float top, float bottom) => new tobii_display_area_t
        {
            top_left_mm_xyz = new TobiiVector3 { x = left, y = top, z = 0 },
            top_right_mm_xyz = new TobiiVector3 { x = right, y = top, z = 0 },
            bottom_left_mm_xyz = new TobiiVector3 { x = left, y = bottom, z = 0 }
        };
    }
}
