/*
 * Computes and maintains a screen plane, a 3D parallelogram, for each eye tracker parameter, based
 * on the monitor selected as that tracker's primary tracking space. Evaluation needs a writable
 * X-config and a selected tracking space. TryFindScreenPlane then picks the plugged-in screen with
 * a matching instance id and finds a stored plane configuration or assembles one from
 * tracking-space and geometry state. It merges templates into the result when it is partial and
 * converts the bag into a parallelogram. Activate opens four subscriptions per parameter; a change
 * recomputes the plane through UpdateScreenPlane, which rebuilds all four subscriptions before
 * storing the plane or requesting re-evaluation. DeActivate drops the live subscriptions but keeps
 * their holders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// Per-parameter screen ids, screen planes, their getters and the primary screen components are
    /// base-class fields; this class writes them from subscription callbacks as well as returning
    /// results through EvaluateForScreenPlane.
    /// </summary>
    public class ScreenPlaneForSelectedMonitor : ScreenPlaneForTrackerBase
    {
        /// <summary>
        /// Used only by the public constructor; derived types pass their own rank through the
        /// protected one.
        /// </summary>
        private const int _rank = 2101; // set low rank (2101) to evaluate screen plane before DisplayArea

        /// <summary>
        /// Instance-wide rather than per parameter: each CreateDisplayAreaFromScreenPlaneBag call
        /// overwrites it, and GetAngleDegrees reads whichever bag was converted last.
        /// </summary>
        protected XConfiguration XConfig;

        public ScreenPlaneForSelectedMonitor(IStateComponentManager stateComponentManager, IStateManager stateManager)
            : this(stateComponentManager, stateManager, _rank)
        {
        }

        /// <summary>
        /// The four maps are keyed by parameter, and each SerialDisposable holds the live
        /// subscription; assigning a new Disposable disposes the one it replaces, so re-subscribing
        /// never leaves two active for one parameter.
        /// </summary>
        private readonly ConcurrentDictionary<string, SerialDisposable> _mountingCradleUpdateSubscriptions =
            new ConcurrentDictionary<string, SerialDisposable>();

        private readonly ConcurrentDictionary<string, SerialDisposable> _selectedPrimaryTrackingSpaceSubscriptions =
            new ConcurrentDictionary<string, SerialDisposable>();

        private readonly ConcurrentDictionary<string, SerialDisposable> _selectedTrackingSpaceSubscriptions =
            new ConcurrentDictionary<string, SerialDisposable>();

        private readonly ConcurrentDictionary<string, SerialDisposable> _selectedTrackingSpaceGeometrySubscriptions =
            new ConcurrentDictionary<string, SerialDisposable>();

        /// <summary>
        /// The flag is true for every path this class reads under a parameter root and false only
        /// for allScreens, which it reads without one.
        /// </summary>
        protected ScreenPlaneForSelectedMonitor(IStateComponentManager stateComponentManager, IStateManager stateManager, int rank)
            : base(stateComponentManager, stateManager, rank)
        {
            // establish dependency to x-config writable state
            AddNeededPath("component.tracker.lowlevel.isXConfigWritable", true);
            AddNeededPath("component.tracker.lowlevel.integrationType", true);
            AddNeededPath("component.tracker.lowlevel.platformType", true);
            AddNeededPath("component.tracker.lowlevel.url", true);
            AddNeededPath("component.tracker.lowlevel.mountingGeometry", true);
            AddNeededPath("component.tracker.platform.hardwareType", true);

            AddNeededPath("component.trackingSpace.allScreens", false);
            AddNeededPath(SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath, true);
            AddNeededPath(SelectedMonitorProvider.TrackingSpacesPath, true);
            AddNeededPath(SelectedMonitorProvider.TrackingSpaceGeometriesPath, true);
        }

        /// <summary>
        /// Returns false with no error when X-config is not writable, so that case is not reported
        /// as a missing screen; an empty selected tracking space or any TryFindScreenPlane failure
        /// yields ScreenNotFound.
        /// </summary>
        protected override bool EvaluateForScreenPlane(string param, out ScreenInformationComponent internalScreen, out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error)
        {
            internalScreen = null;
            screenPlaneParallelogram = null;
            error = null;

            if (!IsXConfigWritable(param))
            {
                return false;
            }

            string selectedTrackingSpace = GetSelectedTrackingSpace(param);
            if (string.IsNullOrEmpty(selectedTrackingSpace))
            {
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.ScreenNotFound);
                return false;
            }

            // TryFindScreenPlane turns the value "Default" into null.
            var mountingCradle = _stateManager.GetStateValueOrDefault<string>("global.trackingSpaces.internalScreen.mountingCradle");
            return TryFindScreenPlane(param, GetUri(param), selectedTrackingSpace, mountingCradle, out internalScreen, out screenPlaneParallelogram, out error);
        }

        /// <summary>
        /// Subscriptions open only after base activation succeeds, using the tracking space
        /// currently selected for the parameter.
        /// </summary>
        public override bool Activate(string param)
        {
            if (!base.Activate(param))
            {
                return false;
            }

            // NOTE explicitly subscribe to selected monitor updates since the collections containing screen information may not always change when selected screen changes
            UpdateSubscriptions(param, GetUri(param), GetSelectedTrackingSpace(param));

            return true;
        }

        /// <summary>
        /// Setting Disposable to null disposes the current subscription without disposing the
        /// SerialDisposable itself, so each holder stays in its map and the next Activate reuses
        /// it.
        /// </summary>
        public override bool DeActivate(string param)
        {
            if (!base.DeActivate(param))
            {
                return false;
            }

            if (_mountingCradleUpdateSubscriptions.TryGetValue(param, out SerialDisposable sd))
            {
                sd.Disposable = null;
            }

            if (_selectedTrackingSpaceSubscriptions.TryGetValue(param, out sd))
            {
                sd.Disposable = null;
            }

            if (_selectedPrimaryTrackingSpaceSubscriptions.TryGetValue(param, out sd))
            {
                sd.Disposable = null;
            }

            if (_selectedTrackingSpaceGeometrySubscriptions.TryGetValue(param, out sd))
            {
                sd.Disposable = null;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the condition holds and the map has an entry for param; that
        /// entry is disposed and removed. Removal matters because a disposed SerialDisposable
        /// disposes anything assigned later at once, so GetOrAdd must create a fresh one. When the
        /// condition holds but no entry exists, it returns false and the caller goes on to
        /// subscribe.
        /// </summary>
        private bool ConditionalDispose(string param, ConcurrentDictionary<string, SerialDisposable> map,
            Func<bool> condition)
        {
            if (!condition() || !map.TryGetValue(param, out var disposable))
            {
                return false;
            }

            disposable.Dispose();
            map.Remove(param);

            return true;
        }

        /// <summary>
        /// Called from Activate and from UpdateScreenPlane, so every recomputation rebuilds all
        /// four subscriptions with the latest tracking space. Each one is torn down instead when
        /// its own guard holds.
        /// </summary>
        private void UpdateSubscriptions(string param, Uri uri, string trackingSpace)
        {
            UpdateSelectedPrimaryTrackingSpaceSubscription(param, uri);
            UpdateSelectedTrackingSpaceSubscription(param, uri, trackingSpace);
            UpdateSelectedTrackingSpaceGeometriesSubscription(param, uri, trackingSpace);
            UpdateMountingCradleSubscription(param, uri, trackingSpace);
        }

        private void UpdateSelectedPrimaryTrackingSpaceSubscription(string param, Uri uri)
        {
            if (ConditionalDispose(param, _selectedPrimaryTrackingSpaceSubscriptions, () => param.IsNullOrEmpty() || uri == null))
            {
                return;
            }

            // Here the primary-space path is rooted at the tracker URL string, whereas
            // GetSelectedTrackingSpace roots the same path at param.
            var directoryStatePath = SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath.AddParameterRoot(uri.OriginalString);
            _selectedPrimaryTrackingSpaceSubscriptions.GetOrAdd(param, new SerialDisposable()).Disposable =
                _stateManager.CreateSimpleStateChangedObservable<IPropertyBag>(directoryStatePath).Select(bag => bag.GetValueOrDefault<string>("primary")).Subscribe(newSelectedTrackingSpace =>
                {
                    // When the new space matches no screen in allScreens, only re-evaluation is
                    // requested and the tracked screen id is left unchanged. SingleOrDefault
                    // throws if two screens share the instance id.
                    var screen = GetScreenIdForTrackingSpace(newSelectedTrackingSpace);
                    if (screen == null)
                    {
                        SetNeedsReEvaluation(param);
                        return;
                    }

                    // The screen id is updated first, so the base-class screen state points at the
                    // new monitor before its plane is stored.
                    UpdateTrackedScreenIdForParam(param, screen.Id);
                    UpdateScreenPlane(param, uri, newSelectedTrackingSpace, ComputeScreenPlane(param, uri, newSelectedTrackingSpace));
                });
        }

        private void UpdateMountingCradleSubscription(string param, Uri uri, string selectedTrackingSpace)
        {
            // Unlike the other three guards, this one tests the tracking space and not param.
            if (ConditionalDispose(param, _mountingCradleUpdateSubscriptions, () => uri == null || selectedTrackingSpace.IsNullOrEmpty()))
            {
                return;
            }

            var mountingCradle = "global.trackingSpaces.internalScreen.mountingCradle";
            _mountingCradleUpdateSubscriptions.GetOrAdd(param, new SerialDisposable()).Disposable =
                _stateManager.CreateSimpleStateChangedObservable<string>(mountingCradle).Subscribe(mc =>
                {
                    // The emitted cradle is passed on; if it is null, ComputeScreenPlane reads the
                    // same state path itself.
                    UpdateScreenPlane(param, uri, selectedTrackingSpace, ComputeScreenPlane(param, uri, selectedTrackingSpace, mc));
                });
        }

        private void UpdateSelectedTrackingSpaceSubscription(string param, Uri uri, string selectedTrackingSpace)
        {
            // This guard does not test selectedTrackingSpace, so an empty value still subscribes,
            // under a path rooted at it.
            if (ConditionalDispose(param, _selectedTrackingSpaceSubscriptions, () => param.IsNullOrEmpty() || uri == null))
            {
                return;
            }

            // This is the same path FindScreenPlaneConfigurationForTracker reads tracking-space
            // properties from. The emitted bag is ignored and the plane is recomputed from state.
            var directoryStatePath = SelectedMonitorProvider.TrackingSpacesPath.AddParameterRoot(selectedTrackingSpace);
            _selectedTrackingSpaceSubscriptions.GetOrAdd(param, new SerialDisposable()).Disposable =
                _stateManager.CreateSimpleStateChangedObservable<IPropertyBag>(directoryStatePath).Subscribe(trackingSpaceProperties =>
                {
                    UpdateScreenPlane(param, uri, selectedTrackingSpace, ComputeScreenPlane(param, uri, selectedTrackingSpace));
                });
        }

        private void UpdateSelectedTrackingSpaceGeometriesSubscription(string param, Uri uri, string selectedTrackingSpace)
        {
            if (ConditionalDispose(param, _selectedTrackingSpaceGeometrySubscriptions, () => param.IsNullOrEmpty() || uri == null))
            {
                return;
            }

            // The identifier captures the cradle as read now; a later cradle change reaches
            // UpdateScreenPlane through the cradle subscription, which rebuilds this subscription
            // with the new value.
            string mountingCradle = _stateManager.GetStateValueOrDefault<string>("global.trackingSpaces.internalScreen.mountingCradle");
            var geometryIdentifier = new TrackingSpaceGeometryIdentifier(uri, selectedTrackingSpace, mountingCradle);
            var geometryStatePath = SelectedMonitorProvider.TrackingSpaceGeometriesPath.AddParameterRoot((string)geometryIdentifier);
            _selectedTrackingSpaceGeometrySubscriptions.GetOrAdd(param, new SerialDisposable()).Disposable =
                _stateManager.CreateSimpleStateChangedObservable<IPropertyBag>(geometryStatePath).Subscribe(geometry =>
                {
                    UpdateScreenPlane(param, uri, selectedTrackingSpace, ComputeScreenPlane(param, uri, selectedTrackingSpace));
                });
        }

        /// <summary>
        /// Returns the whole component, not just its id, or null when no screen matches. Unlike
        /// TryFindScreenPlane, it does not require the screen to be plugged in.
        /// </summary>
        private ScreenInformationComponent GetScreenIdForTrackingSpace(string trackingSpace)
        {
            return _stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens")
                .Cast<ScreenInformationComponent>()
                .SingleOrDefault(screen => screen.ScreenInformation.InstanceId.ToString().Equals(trackingSpace));
        }

        private void UpdateTrackedScreenIdForParam(string param, int screenId)
        {
            // TryUpdate compares against the value just read, so the id is replaced unless another
            // thread changed it in between. The indexer throws KeyNotFoundException if param has
            // no entry, as does the lookup in _primaryScreenInformationComponents.
            _screenIds.TryUpdate(param, screenId, _screenIds[param]);
            _screenIdGetter.SetValue(param, screenId);

            _primaryScreenInformationComponents[param].UpdateScreenId(screenId);
        }

        /// <summary>
        /// Collapses every failure into Parallelogram3.Empty and discards the error;
        /// UpdateScreenPlane treats Empty as a request for re-evaluation, and
        /// EvaluateForScreenPlane then reports the error.
        /// </summary>
        private Parallelogram3 ComputeScreenPlane(string param, Uri uri, string trackingSpace, string mountingCradle = null)
        {
            if (uri == null || trackingSpace.IsNullOrEmpty())
            {
                return Parallelogram3.Empty;
            }

            // Only a null argument triggers the state read; an explicit empty string is kept.
            mountingCradle = mountingCradle ?? _stateManager.GetStateValueOrDefault<string>("global.trackingSpaces.internalScreen.mountingCradle");

            if (!TryFindScreenPlane(param, uri, trackingSpace, mountingCradle, out _, out var screenPlaneParallelogram, out _ /* This error is handled by re-evaluation */))
            {
                return Parallelogram3.Empty;
            }

            return screenPlaneParallelogram;
        }

        /// <summary>
        /// Re-subscribing comes first, so the subscriptions follow the tracking space used here
        /// even when no plane was found.
        /// </summary>
        private void UpdateScreenPlane(string param, Uri uri, string trackingSpace, Parallelogram3 displayArea)
        {
            UpdateSubscriptions(param, uri, trackingSpace);

            if (displayArea == Parallelogram3.Empty)
            {
                this.LogDebug("No screen plane could be found. Marked for re-evaluation");
                SetNeedsReEvaluation(param);
                return;
            }

            this.LogDebug("Screen plane dependencies changed, recomputing screen plane");
            // The stored plane and its getter both receive the new value; re-evaluation is
            // requested in either branch.
            _screenPlanes.AddOrUpdate(param, displayArea, (_, __) => displayArea);
            _screenPlaneGetter.SetValue(param, displayArea);
            SetNeedsReEvaluation(param);
        }

        private bool TryFindScreenPlane(string param, Uri uri, string selectedTrackingSpace, string mountingCradle, out ScreenInformationComponent suitableScreen, out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error)
        {
            suitableScreen = null;
            screenPlaneParallelogram = null;
            error = null;

            // "Default" counts as no cradle, so the queries and the internal-screen check below
            // see null.
            if (mountingCradle != null && "Default".Equals(mountingCradle))
            {
                mountingCradle = null;
            }

            var collection = _stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens").Cast<ScreenInformationComponent>();
            // Only a plugged-in screen qualifies; SingleOrDefault throws if more than one
            // plugged-in screen has this instance id.
            suitableScreen = collection.SingleOrDefault(screen => screen.ScreenInformation.InstanceId.ToString().Equals(selectedTrackingSpace) && screen.ScreenInformation.IsPluggedIn);

            if (suitableScreen == null)
            {
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.ScreenNotFound);
                return false;
            }

            // The machine-internal flag decides whether the cradle takes part in the lookup.
            var screenPlaneConfiguration = FindScreenPlaneConfigurationForTracker(uri, selectedTrackingSpace, mountingCradle, suitableScreen.ScreenInformation.IsMachineInternal);
            if (screenPlaneConfiguration == null)
            {
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.ScreenNotFound);
                return false;
            }

            var screenPlaneBag = screenPlaneConfiguration.ScreenPlane;
            // Only a screen plane flagged IsPartial goes through the template merge; one without the
            // flag is complete.
            var isScreenPlanePartial = screenPlaneConfiguration.IsPartial;
            if (isScreenPlanePartial)
            {
                // screen plane is partially defined, so we grab the template and merge it into returned bag.
                // this assures we don't use an outdated template if there was a bug in writing the template.

                var mountingGeometry = _stateComponentManager.GetStateValueOrFallback($"{{{param}}}.component.tracker.lowlevel.mountingGeometry", (EyetrackerMountingGeometry)null);
                // Null when the parameter has no mountingGeometry state.
                var template = mountingGeometry?.GetScreenPlaneTemplate();
                var matchingTemplateConfiguration = FindTemplateForTracker(param, mountingCradle, suitableScreen.ScreenInformation.IsMachineInternal)?.ScreenPlane;
                // Fails when neither the tracker's mounting-geometry template nor a configured
                // template exists. It also fails when a cradle is set on a machine-internal screen
                // and no configured template matches that cradle, even if the tracker template
                // exists.
                if ((template == null && matchingTemplateConfiguration == null) ||
                    (!mountingCradle.IsNullOrEmpty() && matchingTemplateConfiguration == null && suitableScreen.ScreenInformation.IsMachineInternal))
                {
                    error = new ScreenPlaneConfigurationError(ConfigurationStatus.ScreenNotFound);
                    return false;
                }


                // The three offsets are read before the unions because the merged bag keeps only
                // one ExternalOffsetMm; they are summed below instead.
                var trackerExternalOffset =
                    template?.GetValueOrDefault<IPropertyBag>("ExternalOffsetMm");
                var screenExternalOffset =
                    matchingTemplateConfiguration?.GetValueOrDefault<IPropertyBag>("ExternalOffsetMm");
                var partialExternalOffset = screenPlaneBag.GetValueOrDefault<IPropertyBag>("ExternalOffsetMm");

                // With both templates present, the configured one goes first in the union;
                // otherwise whichever exists is used.
                template = template != null && matchingTemplateConfiguration != null
                    ? matchingTemplateConfiguration.Union(template)
                    : template ?? matchingTemplateConfiguration;

                // The partial plane is unioned with the merged template, with the partial's own
                // values placed first.
                screenPlaneBag = screenPlaneConfiguration.ScreenPlane.Union(template);

                // Starts at zero, so a missing offset adds nothing. For example, tracker (0, 10,
                // 0), screen template (5, 0, 0) and partial (0, 0, 2) give (5, 10, 2), which
                // replaces whichever single offset the union kept.
                var externalOffset = new Vector3();

                if (trackerExternalOffset != null)
                {
                    externalOffset += trackerExternalOffset.ToVector3();
                }
                if (screenExternalOffset != null)
                {
                    externalOffset += screenExternalOffset.ToVector3();
                }
                if (partialExternalOffset != null)
                {
                    externalOffset += partialExternalOffset.ToVector3();
                }

                screenPlaneBag.SetValue("ExternalOffsetMm", externalOffset.ConvertToPropertyBag());
            }

            // Reached directly for a complete plane, or after the merge for a partial one.
            screenPlaneParallelogram = CreateDisplayAreaFromScreenPlaneBag(screenPlaneBag);
            return true;
        }

        /// <summary>
        /// First tries a stored configuration keyed by tracker URL, monitor instance id and cradle.
        /// Failing that, it builds one from the tracking-space and geometry bags in state.
        /// </summary>
        private ScreenPlaneConfiguration FindScreenPlaneConfigurationForTracker(Uri uri,
            string selectedTrackingSpace, string mountingCradle, bool machineInternalMonitor)
        {
            // The cradle enters the query only for a machine-internal monitor with a non-empty
            // cradle; otherwise the query asks for an empty MountingCradle.
            var queryBase =
                $"trackerDependent.Url == \"{uri.OriginalString}\" && screenDependent.PhysicalMonitorInstanceId == \"{selectedTrackingSpace}\" && screenDependent.MountingCradle == \"{(machineInternalMonitor && !mountingCradle.IsNullOrEmpty() ? mountingCradle : string.Empty)}\"";

            // Find specific screen plane with both screen and tracker instanceId
            var query = (queryBase).Replace(".", "__");

            var specific =
                _stateManager.GetStateValueOrFallback<ScreenPlaneConfiguration>($"configuration.screenPlanes.Q({query})", null);
            if (specific != null)
            {
                return specific;
            }

            // We don't have any specific screen plane. Let's build it from the geometries.

            var trackingSpaceProperties = _stateComponentManager.GetStateValueOrDefault<IPropertyBag>(
                SelectedMonitorProvider.TrackingSpacesPath.AddParameterRoot(selectedTrackingSpace));

            // For external monitors the cradle part is an empty string; for internal ones it may
            // be null after "Default" was cleared.
            var trackingSpaceGeometryIdentifier = new TrackingSpaceGeometryIdentifier(uri, selectedTrackingSpace, machineInternalMonitor ? mountingCradle : string.Empty);
            var geometryProperties = _stateComponentManager.GetStateValueOrDefault<IPropertyBag>(
                SelectedMonitorProvider.TrackingSpaceGeometriesPath.AddParameterRoot((string)trackingSpaceGeometryIdentifier));
            if (trackingSpaceProperties == null ||
                geometryProperties == null)
            {
                return null;
            }

            // The deep copies keep the IsPartial property added below and the later merges off the
            // bags stored in state. Geometry values go first in the union.
            var partialScreenPlane = (IMutablePropertyBag)geometryProperties.CreateDeepCopy().Union(trackingSpaceProperties.CreateDeepCopy());

            var wrappedScreenPlane = new MutablePropertyBag();
            wrappedScreenPlane.CreateProperty("screenPlane", partialScreenPlane);
            var config = new ScreenPlaneConfiguration();
            // A successful first parse returns the plane as complete. Otherwise IsPartial is added
            // to the bag held in the wrapper and the parse is retried, returning null if that
            // fails too.
            if (config.FromPropertyBag(wrappedScreenPlane))
            {
                return config;
            }

            partialScreenPlane.CreateProperty("IsPartial", true);
            return config.FromPropertyBag(wrappedScreenPlane) ? config : null;
        }

        /// <summary>
        /// Makes up to three lookups, each used only if the one before returned null: platform type
        /// with integration type, then hardware type with integration type, then, for a
        /// machine-internal screen with a cradle, the cradle alone. All require IsTemplate to equal
        /// "True", the text of true.ToString().
        /// </summary>
        private ScreenPlaneConfiguration FindTemplateForTracker(string param, string mountingCradle, bool isMachineInternal)
        {
            // Missing types fall back to empty strings, so the query then matches only entries
            // with empty values.
            var trackerPlatformType = _stateComponentManager.GetStateValueOrFallback($"{{{param}}}.component.tracker.lowlevel.platformType", string.Empty);
            var trackerIntegrationType = _stateComponentManager.GetStateValueOrFallback($"{{{param}}}.component.tracker.lowlevel.integrationType", string.Empty);
            var query = ($"trackerDependent.PlatformType == \"{trackerPlatformType}\" && trackerDependent.IntegrationType == \"{trackerIntegrationType}\" && screenPlane.IsTemplate == \"{true.ToString()}\" && screenDependent.MountingCradle == \"{(mountingCradle.IsNullOrEmpty() ? string.Empty : mountingCradle)}\"").Replace(".", "__");
            var queryPath = $"configuration.screenPlanes.Q({query})";

            var template =
                _stateManager.GetStateValueOrFallback<ScreenPlaneConfiguration>(queryPath, null);

            // it's normal that Q() fails first time for PlatformType. But it might not fail second time for HardwareType - it just returns empty IPropertyBag.
            // This is why we check for null here.
            if (template == null)
            {
                //failed to get template by PlatformType, lets try HardwareType.
                var trackerHardwareType = _stateComponentManager.GetStateValueOrFallback($"{{{param}}}.component.tracker.platform.hardwareType", string.Empty);
                query = ($"trackerDependent.HardwareType == \"{trackerHardwareType}\" && trackerDependent.IntegrationType == \"{trackerIntegrationType}\" && screenPlane.IsTemplate == \"{true.ToString()}\" && screenDependent.MountingCradle == \"{(mountingCradle.IsNullOrEmpty() ? string.Empty : mountingCradle)}\"").Replace(".", "__");
                queryPath = $"configuration.screenPlanes.Q({query})";
                template =
                    _stateManager.GetStateValueOrFallback<ScreenPlaneConfiguration>(queryPath, null);
            }

            // NOTE it is also possible to have IsTemplate=false and MiddleOfScreenFromScreen=false
            // these entries are used only for determining middle of screen from screen plane and can be safely ignored
            if (template == null && isMachineInternal && !mountingCradle.IsNullOrEmpty())
            {
                // Drops tracker and integration types, so any template entry for this cradle can
                // match.
                query = ($"screenPlane.IsTemplate == \"{true.ToString()}\" && screenDependent.MountingCradle == \"{(mountingCradle.IsNullOrEmpty() ? string.Empty : mountingCradle)}\"").Replace(".", "__");
                queryPath = $"configuration.screenPlanes.Q({query})";
                template =
                    _stateManager.GetStateValueOrFallback<ScreenPlaneConfiguration>(queryPath, null);
            }

            return template;
        }

        /// <summary>
        /// XConfig is set before GetAngleDegrees runs, so an override of that method sees this
        /// bag's configuration. The calculator combines monitor size, angle and both offsets into
        /// the parallelogram.
        /// </summary>
        private Parallelogram3 CreateDisplayAreaFromScreenPlaneBag(IPropertyBag screenPlaneBag)
        {
            XConfig = new XConfiguration(screenPlaneBag);

            double angleDegreesToXconfig = GetAngleDegrees();
            return new Parallelogram3FromXConfigCalculator(
                XConfig.MonitorSize, 
                angleDegreesToXconfig, 
                XConfig.InternalOffsetMm, 
                XConfig.ExternalOffsetMm)
                .CalculateDisplayArea();
        }

        private bool IsXConfigWritable(string param)
        {
            // False when the state is absent, which makes EvaluateForScreenPlane return without an
            // error.
            return _stateComponentManager.GetStateValueOrFallback($"{{{param}}}.component.tracker.lowlevel.isXConfigWritable", false);
        }

        private string GetSelectedTrackingSpace(string param)
        {
            // Empty string when the parameter has no primary tracking space; callers treat empty
            // as no monitor selected.
            return _stateComponentManager.GetStateValueOrFallback(SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath.AddParameterRoot(param), string.Empty);
        }

        private Uri GetUri(string param)
        {
            // There is no fallback: new Uri throws ArgumentNullException for a null string and
            // UriFormatException for a malformed one, and the exception leaves Activate or
            // EvaluateForScreenPlane.
            return new Uri(_stateComponentManager.GetStateValue<string>($"{{{param}}}.component.tracker.lowlevel.url"));
        }


        /// <summary>
        /// Gets the angle degrees from the configuration.
        /// The "angle" is how much from the horizontal starting position the monitor is currently tilted or rotated to
        /// </summary>
        protected virtual double GetAngleDegrees()
        {
            // Reads the XConfig set just before by CreateDisplayAreaFromScreenPlaneBag; an
            // override that ignores XConfig changes the tilt used for every plane.
            return XConfig.Angle;
        }

    }
}
