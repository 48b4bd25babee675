/*
 * Keeps three persisted maps (tracker to tracking-space mapping, tracking spaces and
 * tracking-space geometries) and serves each entry as state under a parametrized path. Each map is
 * a StateDictionary backed by a global store path, with auto-sync in both directions, and is
 * registered as an observer so that changes in the store mark its cached copy stale. Incoming
 * "set" signals reach StateChanged and are routed to an AddOrUpdate method. That method validates
 * the single entry, writes it to the map and pushes the map to the store, publishes the value at
 * its parametrized component path, and then raises the matching "changed" signal with the key.
 * GetState answers reads by taking the parameter root of the requested path and looking it up in
 * the matching map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// Provides the state for the tracker's selected monitor and the trackingspaces associated with it
    /// Provides PathParameter "id" to get trackingspace
    /// </summary>
    internal class SelectedMonitorProvider : IRankedResourceComponent, IStateObserver
    {
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly StateDictionary<IPropertyBag> _trackerToTrackingSpaceMappings;
        private readonly StateDictionary<IPropertyBag> _trackingSpaces;
        private readonly StateDictionary<IPropertyBag> _trackingSpaceGeometries;

        internal const string PhysicalSizeMillimeters = "PhysicalMonitorSizeMm";
        internal const string ExternalOffsetMillimeters = "ExternalOffsetMm";
        internal const string MountingCradle = "mountingCradle";
        internal const string Primary = "primary";
        /// <summary>
        /// Used as a concurrent set of advertised paths; every insert in this class stores false,
        /// so only the keys matter. Parametrized paths are added as keys appear, so ProvidesPaths
        /// grows at runtime.
        /// </summary>
        protected readonly ConcurrentDictionary<PropertyPath, bool> _providesForPaths = new ConcurrentDictionary<PropertyPath, bool>();

        internal static readonly PropertyPath TrackerTrackingSpaceMappingStorePath = "global.trackingSpaces.mappings";
        public static readonly PropertyPath TrackerPrimaryTrackingSpacePath = "component.tracker.trackingSpaces.mappings.primary";
        public static readonly PropertyPath TrackerTrackingSpaceMappingSetPath = "signal.tracker.trackingSpaces.mappings.set";
        public static readonly PropertyPath TrackerPrimaryTrackingSpaceChangedPath = "signal.tracker.trackingSpaces.mappings.changed";

        internal static readonly PropertyPath TrackingSpacesStorePath = "global.trackingSpaces.spaces";
        public static readonly PropertyPath TrackingSpacesPath = "component.trackingSpaces.spaces";
        public static readonly PropertyPath TrackingSpacesSetPath = "signal.tracker.trackingSpaces.spaces.set";
        public static readonly PropertyPath TrackingSpacesChangedPath = "signal.tracker.trackingSpaces.spaces.changed";

        internal static readonly PropertyPath TrackingSpaceGeometriesStorePath = "global.trackingSpaces.geometries";
        public static readonly PropertyPath TrackingSpaceGeometriesPath = "component.trackingSpaces.geometries";
        public static readonly PropertyPath TrackingSpaceGeometriesSetPath = "signal.tracker.trackingSpaces.geometries.set";
        public static readonly PropertyPath TrackingSpaceGeometriesChangedPath = "signal.tracker.trackingSpaces.geometries.changed";

        private static readonly PropertyPath TrackerComponentUrlPath = new PropertyPath("component.tracker.lowlevel.url");

        /// <summary>
        /// The tracker URL path is declared as needed because GetState reads it to resolve an
        /// integer parameter into a mapping key.
        /// </summary>
        private static readonly HashSet<PropertyPath> _needsPaths = new HashSet<PropertyPath>() { TrackerComponentUrlPath };
        private static readonly HashSet<PropertyPath> _observesPaths = new HashSet<PropertyPath>() { TrackerTrackingSpaceMappingSetPath, TrackingSpacesSetPath, TrackingSpaceGeometriesSetPath };

        public SelectedMonitorProvider(IStateManager stateManager, IStateComponentManager stateComponentManager)
        {
            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;

            // Providing paths
            _providesForPaths.TryAdd(TrackerPrimaryTrackingSpacePath, false);
            _providesForPaths.TryAdd(TrackerPrimaryTrackingSpaceChangedPath, false);

            _providesForPaths.TryAdd(TrackingSpacesPath, false);
            _providesForPaths.TryAdd(TrackingSpacesChangedPath, false);

            _providesForPaths.TryAdd(TrackingSpaceGeometriesPath, false);
            _providesForPaths.TryAdd(TrackingSpaceGeometriesChangedPath, false);

            // Registers this instance as a state observer and resource provider before the three
            // maps below are created.
            _stateManager.AddObserver(this);
            _stateComponentManager.RegisterResourceComponent(this);

            // Tracker tracking space mappings
            _trackerToTrackingSpaceMappings = new StateDictionary<IPropertyBag>(TrackerTrackingSpaceMappingStorePath, _stateManager, _stateManager, true, true);
            // Lets the store notify the map so its next read reloads the persisted data rather
            // than using a stale copy.
            _stateManager.AddObserver(_trackerToTrackingSpaceMappings);
            foreach (var value in _trackerToTrackingSpaceMappings.Keys)
            {
                // Advertises a parametrized path for each mapping already persisted, so stored
                // entries can be served from startup without a new set signal.
                _providesForPaths.TryAdd(TrackerPrimaryTrackingSpacePath.AddParameterRoot(value), false);
            }

            // Tracking spaces
            _trackingSpaces = new StateDictionary<IPropertyBag>(TrackingSpacesStorePath, _stateManager, _stateManager, true, true);
            _stateManager.AddObserver(_trackingSpaces);
            foreach (var value in _trackingSpaces.Keys)
            {
                _providesForPaths.TryAdd(TrackingSpacesPath.AddParameterRoot(value), false);
            }

            // Tracking space geometries
            _trackingSpaceGeometries = new StateDictionary<IPropertyBag>(TrackingSpaceGeometriesStorePath, _stateManager, _stateManager, true, true);
            _stateManager.AddObserver(_trackingSpaceGeometries);
            foreach (var value in _trackingSpaceGeometries.Keys)
            {
                _providesForPaths.TryAdd(TrackingSpaceGeometriesPath.AddParameterRoot(value), false);
            }
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // The parameter is carried as the root of the requested path, so a parametrized
            // request still ends with the base path. A request with no parameter root makes
            // InvokeActionForParametrizedStatePath return default, which for IStateBag is null.
            if (pathToState.Path.EndsWith(TrackerPrimaryTrackingSpacePath.Path))
            {
                return Task.FromResult(InvokeActionForParametrizedStatePath<IStateBag>(pathToState, (param, statePath) =>
                {
                    // An integer parameter is read as a tracker index. For "0", it reads the
                    // tracker URL at the path rooted with "0" and uses that string as the mapping
                    // key. Any other parameter is used directly as the key.
                    var trackingSpaceKey = IsInteger(param) ? _stateManager.GetStateValueOrFallback(TrackerComponentUrlPath.AddParameterRoot(param), (string)null) : param;

                    // An unresolved URL and an unknown key both give an empty string, as does a
                    // stored mapping that has no "primary" value.
                    if (trackingSpaceKey == null || !_trackerToTrackingSpaceMappings.TryGetValue(trackingSpaceKey, out var propertyBag))
                    {
                        // Return empty string rather than null
                        return StateBag.CreateForValue(pathToState, string.Empty);
                    }

                    return StateBag.CreateForValue(pathToState, propertyBag.GetValueOrFallback<string>(Primary, string.Empty));
                }));
            }
            else if (pathToState.Path.EndsWith(TrackingSpacesPath.Path))
            {
                return Task.FromResult(InvokeActionForParametrizedStatePath<IStateBag>(pathToState, (param, statePath) =>
                {
                    // Unknown tracking-space ids yield a bag whose value is null; they do not
                    // yield a null task result.
                    if (_trackingSpaces.TryGetValue(param, out var trackingSpace))
                    {
                        return StateBag.CreateForValue(pathToState, trackingSpace);
                    }

                    return StateBag.CreateForValue(pathToState, null);
                }));
            }
            else if (pathToState.Path.EndsWith(TrackingSpaceGeometriesPath.Path))
            {
                return Task.FromResult(InvokeActionForParametrizedStatePath<IStateBag>(pathToState, (param, statePath) =>
                {
                    // The parameter goes through TrackingSpaceGeometryIdentifier before lookup, as
                    // AddOrUpdateTrackingSpaceGeometry does before storing.
                    var geometryIdentifier = TrackingSpaceGeometryIdentifier.ParseString(param);
                    if (_trackingSpaceGeometries.TryGetValue(geometryIdentifier.ToString(), out var geometryValue))
                    {
                        return StateBag.CreateForValue(pathToState, geometryValue);
                    }

                    return StateBag.CreateForValue(pathToState, null);
                }));
            }

            // Paths that match none of the three families return a completed task with a null bag.
            return Task.FromResult<IStateBag>(null);
        }

        /// <summary>
        /// Given statePath with parameter root will invoke action with that value
        /// </summary>
        /// <typeparam name="T">Action return value type</typeparam>
        /// <param name="action">The action to invoke. First parameter is the pathparameter "id" and second is the path to state</param>
        /// <returns>Whatever the action returns or nothing if no parameter root is present on statePath</returns>
        private T InvokeActionForParametrizedStatePath<T>(PropertyPath statePath, Func<string, PropertyPath, T> action)
        {
            var pathParameter = statePath.GetParameterRoot();
            if (pathParameter.IsNullOrEmpty())
            {
                return default(T);
            }

            // The action receives the parameter and the path with its root dropped. Every caller
            // here builds its result from the full pathToState instead.
            return action(pathParameter, statePath.DropRoot());
        }

        public int Rank => 2000;

        public IEnumerable<PropertyPath> ProvidesPaths => _providesForPaths.Keys;
        public IEnumerable<PropertyPath> NeedsPaths => _needsPaths;

        public void StateChanged(IStateBag stateBag)
        {
            try
            {
                // Only the three set signals listed in _observesPaths are handled; any other bag
                // that reaches here is ignored.
                if (stateBag.RepresentsNode.Equals(TrackerTrackingSpaceMappingSetPath))
                {
                    AddOrUpdateTrackerTrackingSpaceMap(stateBag);
                }
                else if (stateBag.RepresentsNode.Equals(TrackingSpacesSetPath))
                {
                    AddOrUpdateTrackingSpace(stateBag);
                }
                else if (stateBag.RepresentsNode.Equals(TrackingSpaceGeometriesSetPath))
                {
                    AddOrUpdateTrackingSpaceGeometry(stateBag);
                }
            }
            catch (Exception e)
            {
                // Validation and parsing failures in the handlers are caught here and logged with
                // the bag's JSON data, so they never propagate back into the state manager.
                this.LogWarning($"Could not handle statebag for path {stateBag.RepresentsNode.Path}\nState bag data: {stateBag.Data.ToJson(true, false, null)}", e);
            }
        }

        /// <summary>
        /// Expects the data property named by name to hold a bag with exactly one property. For
        /// example, {"set": {"abc": {"primary": "x"}}} gives key "abc" with value {"primary": "x"}.
        /// A missing property, or zero or two or more entries, throws.
        /// </summary>
        private static KeyValuePair<string, IPropertyBag> ParseKeyValuePair(IStateBag stateBag, string name)
        {
            var propertyBag = stateBag.Data.GetValueOrDefault<IPropertyBag>(name);
            if (propertyBag == null)
            {
                throw new Exception($"Unable to get value for '{name}'. Value do not exist in the data");
            }

            var properties = propertyBag.GetProperties();
            if (properties.Length != 1)
            {
                throw new Exception($"Unexpected number of properties: { properties.Length} (Expected 1)");
            }

            return new KeyValuePair<string, IPropertyBag>(properties[0].Name, properties[0].GetConvertedValue<IPropertyBag>());
        }

        private void AddOrUpdateTrackerTrackingSpaceMap(IStateBag stateBag)
        {
            var kvp = ParseKeyValuePair(stateBag, "set");

            string key = kvp.Key;
            IPropertyBag value = kvp.Value;

            // Update TrackerTrackingSpaceMapping
            var primaryTrackingSpaceForDevice = value.GetValue<string>(Primary); // Primary = "primary"

            Experience.Logging.Abstractions.LogExtensions.LogDebug(this, $"{(_trackerToTrackingSpaceMappings.ContainsKey(key) ? "Replacing " : "Adding ")}value to {TrackerTrackingSpaceMappingStorePath.Path} with primary {primaryTrackingSpaceForDevice}");
            // Because auto-sync-on-write is enabled, this indexer write already tries to push the
            // map to the store, and that attempt swallows failures. The explicit SyncToState below
            // pushes again and throws TimeoutException if the store does not accept the write
            // within the default timeout.
            _trackerToTrackingSpaceMappings[key] = value;
            _trackerToTrackingSpaceMappings.SyncToState();

            // The tracker key becomes the parameter root, so a later GetState for this path finds
            // the entry in the map.
            var statePath = TrackerPrimaryTrackingSpacePath.AddParameterRoot(key);
            _providesForPaths.TryAdd(statePath, false);

            // The returned task is not awaited, so the changed signal below is set right after the
            // write is started.
            _stateManager.SetStateValueAsync(statePath, value);
            // Listeners receive only the key in the changed signal and must read the parametrized
            // path to get the value.
            var signalVal = StateBag.CreateForValue(TrackerPrimaryTrackingSpaceChangedPath, key);
            _stateManager.SetState(signalVal);
        }

        private void AddOrUpdateTrackingSpace(IStateBag stateBag)
        {
            var kvp = ParseKeyValuePair(stateBag, "set");

            var key = kvp.Key;
            var value = kvp.Value;

            // A tracking space needs either a physical size with positive Width and Height, or a
            // "mountingCradle" property when no size is given.
            var physicalMonitorSizeMm = value.GetValueOrFallback<IPropertyBag>(PhysicalSizeMillimeters, (IPropertyBag)null); // PhysicalSizeMillimeters = "PhysicalMonitorSizeMm"
            if (physicalMonitorSizeMm != null)
            {
                var width = physicalMonitorSizeMm.GetValue<double>("Width");
                var height = physicalMonitorSizeMm.GetValue<double>("Height");

                // Validate Physical size of Tracking space
                if (width <= 0)
                {
                    throw new Exception($"Invalid value {PhysicalSizeMillimeters}.Width: {width}"); // PhysicalSizeMillimeters = "PhysicalMonitorSizeMm"
                }

                if (height <= 0)
                {
                    throw new Exception($"Invalid value {PhysicalSizeMillimeters}.Height: {height}"); // PhysicalSizeMillimeters = "PhysicalMonitorSizeMm"
                }
            }
            else // If physical size is null it must be a cradle mounted (head tracking device).
            {
                // Only the presence of the property name is checked; its value is not inspected.
                if (value.PropertyNames.FirstOrDefault(s => s.Equals(MountingCradle)) == null) // MountingCradle = "mountingCradle"
                {
                    throw new Exception($"Missing property '{PhysicalSizeMillimeters}' and/or '{MountingCradle}'"); // PhysicalSizeMillimeters = "PhysicalMonitorSizeMm", MountingCradle = "mountingCradle"
                }
            }

            // Entries are written and synced only after validation passes, so invalid input leaves
            // the store unchanged.
            _trackingSpaces[key] = value;
            _trackingSpaces.SyncToState();

            var statePath = TrackingSpacesPath.AddParameterRoot(key);
            _providesForPaths.TryAdd(statePath, false);
            _stateManager.SetStateValueAsync(statePath, value);

            // Same order as the tracker mapping: store, advertise the path, publish the value,
            // then signal with the key.
            var signalVal = StateBag.CreateForValue(TrackingSpacesChangedPath, key);
            _stateManager.SetState(signalVal);
        }

        private void AddOrUpdateTrackingSpaceGeometry(IStateBag stateBag)
        {
            var kvp = ParseKeyValuePair(stateBag, "set");

            // The raw key is parsed into an identifier. The map key and path parameter use its
            // string cast, and the changed signal uses its ToString().
            var key = TrackingSpaceGeometryIdentifier.ParseString(kvp.Key);
            var value = kvp.Value;

            var externalOffsetMillimeters = value.GetValueOrFallback<IPropertyBag>(ExternalOffsetMillimeters, (IPropertyBag)null); // ExternalOffsetMillimeters = "ExternalOffsetMm"
            if (externalOffsetMillimeters != null)
            {
                // The condition passes when at least one of X, Y or Z converts to a double.
                // Because || short-circuits, the later components are not read once one succeeds.
                // An offset bag with none of the three throws.
                if (!(externalOffsetMillimeters.TryGetValue<double>("X", out var x) ||
                    externalOffsetMillimeters.TryGetValue<double>("Y", out var y) ||
                    externalOffsetMillimeters.TryGetValue<double>("Z", out var z)))
                {
                    throw new Exception($"Invalid value for {ExternalOffsetMillimeters}. At least one X, Y or Z component"); // ExternalOffsetMillimeters = "ExternalOffsetMm"
                }
            }
            else
            {
                // With no offset bag, a "mountingCradle" property name must be present instead, as
                // for tracking spaces.
                if (value.PropertyNames.FirstOrDefault(s => s.Equals(MountingCradle)) == null) // MountingCradle = "mountingCradle"
                {
                    throw new Exception($"Missing property '{ExternalOffsetMillimeters}' and/or property '{MountingCradle}'"); // ExternalOffsetMillimeters = "ExternalOffsetMm", MountingCradle = "mountingCradle"
                }
            }

            _trackingSpaceGeometries[(string)key] = value;
            _trackingSpaceGeometries.SyncToState();

            var statePath = TrackingSpaceGeometriesPath.AddParameterRoot((string)key);
            _providesForPaths.TryAdd(statePath, false);
            _stateManager.SetStateValueAsync(statePath, value);

            var signalVal = StateBag.CreateForValue(TrackingSpaceGeometriesChangedPath, key.ToString());
            _stateManager.SetState(signalVal);
        }

        /// <summary>
        /// Accepts anything int.TryParse accepts, so values such as "-1" or " 3 " also count as
        /// integers.
        /// </summary>
        private static bool IsInteger(string value) => int.TryParse(value, out var _);

        public IEnumerable<PropertyPath> ObservesPaths => _observesPaths;

        /// <summary>
        /// Reported as a store because this instance keeps persisted data and answers reads for it.
        /// </summary>
        public bool IsStore => true;
    }
}
