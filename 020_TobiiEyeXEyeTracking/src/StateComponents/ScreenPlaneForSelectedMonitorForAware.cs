/*
 * Supplies the screen plane and screen id for a peripheral tracker whose generation starts with
 * Generation.EyeXLite, using the monitor selected as the tracker's primary tracking space.
 * Eligibility checks the integration type, the generation and the selected tracking space, then
 * finds the plugged-in screen whose InstanceId matches and takes the plane from the tracker's
 * builtInDisplayArea. After the base class activates, Activate opens three state subscriptions per
 * param: the tracker's primary tracking space, the tracking space entry and its geometry entry.
 * Each notification reruns UpdateSubscriptions and then either republishes the plane or flags the
 * tracker for re-evaluation when no screen or display area is found.
 */
using Tobii.Tech.NETCommon.Mathematics;
using System.Collections.Concurrent;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Tobii.EyeX.EyeTracking.StateComponents {
    public class ScreenPlaneForSelectedMonitorForAware : ScreenPlaneForTrackerBase {
        private const int _rank = 2000;
        /// <summary>
        /// Each map holds one SerialDisposable per param, so assigning a new subscription disposes
        /// the previous one; DeActivate clears the inner subscription but keeps the entry for
        /// reuse.
        /// </summary>
        private readonly ConcurrentDictionary<string, SerialDisposable> _selectedPrimaryTrackingSpaceSubscriptions = new ConcurrentDictionary<string, SerialDisposable>();
        private readonly ConcurrentDictionary<string, SerialDisposable> _selectedTrackingSpaceSubscriptions = new ConcurrentDictionary<string, SerialDisposable>();
        private readonly ConcurrentDictionary<string, SerialDisposable> _selectedTrackingSpaceGeometrySubscriptions = new ConcurrentDictionary<string, SerialDisposable>();

        /// <summary>
        /// Declares the state paths this component depends on and passes _rank to the base
        /// constructor.
        /// </summary>
        public ScreenPlaneForSelectedMonitorForAware(IStateComponentManager stateComponentManager, IStateManager stateManager) : base(stateComponentManager, stateManager, _rank) {
            AddNeededPath("component.tracker.lowlevel.integrationType", true);
            AddNeededPath("component.tracker.lowlevel.platformType", true);
            AddNeededPath("component.tracker.lowlevel.url", true);
            AddNeededPath("component.tracker.lowlevel.mountingGeometry", true);
            AddNeededPath("component.tracker.platform.hardwareType", true);
            AddNeededPath("component.trackingSpace.allScreens", false);
            AddNeededPath("component.tracker.lowlevel.generation", true);
            AddNeededPath(SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath, true);
            AddNeededPath(SelectedMonitorProvider.TrackingSpacesPath, true);
            AddNeededPath(SelectedMonitorProvider.TrackingSpaceGeometriesPath, true);
        }

        /// <summary>
        /// Returning false with error still null means the tracker is not a peripheral or its
        /// generation does not start with Generation.EyeXLite; returning false with ScreenNotFound
        /// means the tracker qualifies but no selected, plugged-in screen is available.
        /// </summary>
        protected override bool EvaluateForScreenPlane(string param, out ScreenInformationComponent suitableScreen, out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error) {
            suitableScreen = null;
            screenPlaneParallelogram = null;
            error = null;
            EyeTrackerIntegrationType integrationType = _stateComponentManager.GetStateValueOrDefault<EyeTrackerIntegrationType>($"{{{param}}}.component.tracker.lowlevel.integrationType");
            if (!IntegrationTypeHelper.IsPeripheral(integrationType)) {
                return false;
            }

            string generation = _stateComponentManager.GetStateValueOrDefault<string>($"{{{param}}}.component.tracker.lowlevel.generation");
            // The value is lower-cased before the prefix test, and a null generation makes the
            // whole expression false through ??, so the tracker is rejected.
            if (!(generation?.ToLowerInvariant().StartsWith(Generation.EyeXLite) ?? false)) {
                return false;
            }

            // An empty string means no primary tracking space is set, because
            // GetSelectedTrackingSpace falls back to string.Empty.
            string selectedTrackingSpace = GetSelectedTrackingSpace(param);
            if (string.IsNullOrEmpty(selectedTrackingSpace)) {
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.ScreenNotFound);
                return false;
            }

            IEnumerable<ScreenInformationComponent> allScreens = _stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens").Cast<ScreenInformationComponent>();
            // Matches the screen whose InstanceId text equals the tracking space id and which is
            // plugged in; SingleOrDefault throws if more than one screen matches.
            suitableScreen = allScreens.SingleOrDefault(screen => screen.ScreenInformation.InstanceId.ToString().Equals(selectedTrackingSpace) && screen.ScreenInformation.IsPluggedIn);
            if (suitableScreen is null) {
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.ScreenNotFound);
                return false;
            }

            // The plane comes from the tracker's built-in display area, not from the screen found
            // above, and may be Parallelogram3.Empty, which UpdateScreenPlane later treats as
            // missing.
            screenPlaneParallelogram = _stateComponentManager.GetStateValueOrDefault<Parallelogram3>($"{{{param}}}.component.tracker.lowlevel.builtInDisplayArea");
            return true;
        }

        /// <summary>
        /// Reads the primary tracking space under the param root and returns string.Empty when it
        /// is unset.
        /// </summary>
        private string GetSelectedTrackingSpace(string param) {
            return _stateComponentManager.GetStateValueOrFallback<string>(SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath.AddParameterRoot(param), string.Empty);
        }

        /// <summary>
        /// Subscriptions open only after the base class has activated, so _screenIds and the
        /// primary screen component already exist for param when the callbacks use them.
        /// </summary>
        public override bool Activate(string param) {
            if (!base.Activate(param)) {
                return false;
            }

            string selectedTrackingSpace = GetSelectedTrackingSpace(param);
            Uri uri = GetUri(param);

            UpdateSubscriptions(param, uri, selectedTrackingSpace);
            return true;
        }

        public override bool DeActivate(string param) {
            if (!base.DeActivate(param)) {
                return false;
            }

            // Setting Disposable to null disposes the current subscription but leaves the
            // SerialDisposable in its map, so a later Activate reuses it through GetOrAdd.
            if (_selectedTrackingSpaceSubscriptions.TryGetValue(param, out SerialDisposable subscription)) {
                subscription.Disposable = null;
            }

            if (_selectedPrimaryTrackingSpaceSubscriptions.TryGetValue(param, out subscription)) {
                subscription.Disposable = null;
            }

            if (_selectedTrackingSpaceGeometrySubscriptions.TryGetValue(param, out subscription)) {
                subscription.Disposable = null;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when condition holds and param has an entry. In that case the
        /// SerialDisposable is disposed for good and removed, so a later GetOrAdd creates a fresh
        /// one.
        /// </summary>
        private bool ConditionalDispose(string param, ConcurrentDictionary<string, SerialDisposable> map, Func<bool> condition) {
            if (!condition() || !map.TryGetValue(param, out SerialDisposable subscription)) {
                return false;
            }
            subscription.Dispose();
            map.Remove(param);
            return true;
        }


        /// <summary>
        /// Called from Activate and again from every UpdateScreenPlane, so each state change
        /// re-creates all three subscriptions for the current tracking space.
        /// </summary>
        private void UpdateSubscriptions(string param, Uri uri, string trackingSpace) {
            UpdateSelectedPrimaryTrackingSpaceSubscription(param, uri);
            UpdateSelectedTrackingSpaceSubscription(param, uri, trackingSpace);
            UpdateSelectedTrackingSpaceGeometriesSubscription(param, uri, trackingSpace);
        }

        /// <summary>
        /// Watches the tracker's primary tracking space, rooted at the tracker url rather than at
        /// param.
        /// </summary>
        private void UpdateSelectedPrimaryTrackingSpaceSubscription(string param, Uri uri) {
            if (ConditionalDispose(param, _selectedPrimaryTrackingSpaceSubscriptions, () => param.IsNullOrEmpty() || uri == null)) {
                return;
            }

            PropertyPath selectedTrackingSpacePath = SelectedMonitorProvider.TrackerPrimaryTrackingSpacePath.AddParameterRoot(uri.OriginalString);

            // Only the bag's "primary" entry is used. When it names a known screen, the screen id
            // is retargeted first and then the plane is republished. For example, a new primary
            // that matches the screen with Id 3 sets _screenIds[param] to 3 before
            // UpdateScreenPlane runs. An unknown id only flags re-evaluation.
            _selectedPrimaryTrackingSpaceSubscriptions.GetOrAdd(param, new SerialDisposable()).Disposable = _stateManager.CreateSimpleStateChangedObservable<IPropertyBag>(selectedTrackingSpacePath).Select(bag => bag.GetValueOrDefault<string>("primary")).Subscribe((newSelectedTrackingSpace) => {
                var newScreenId = GetScreenIdForTrackingSpace(newSelectedTrackingSpace);
                if (newScreenId is null) {
                    SetNeedsReEvaluation(param);
                    return;
                }

                UpdateTrackedScreenIdForParam(param, newScreenId.Id);
                UpdateScreenPlane(param, uri, newSelectedTrackingSpace, _stateComponentManager.GetStateValueOrDefault<Parallelogram3>($"{{{param}}}.component.tracker.lowlevel.builtInDisplayArea"));
            });
        }

        private void UpdateSelectedTrackingSpaceSubscription(string param, Uri uri, string selectedTrackingSpace) {
            if (ConditionalDispose(param, _selectedTrackingSpaceSubscriptions, () => param.IsNullOrEmpty() || uri == null)) {
                return;
            }

            // Rooted at the tracking space id captured when the subscription was made; each
            // UpdateScreenPlane replaces the subscription with one for the id it is given.
            PropertyPath selectedTrackingSpacePath = SelectedMonitorProvider.TrackingSpacesPath.AddParameterRoot(selectedTrackingSpace);

            // The notification content is not read; any change to the tracking space entry just
            // re-reads the built-in display area.
            _selectedTrackingSpaceSubscriptions.GetOrAdd(param, new SerialDisposable()).Disposable = _stateManager.CreateSimpleStateChangedObservable<IPropertyBag>(selectedTrackingSpacePath).Subscribe((trackingSpaceProperties) => {
                UpdateScreenPlane(param, uri, selectedTrackingSpace, _stateComponentManager.GetStateValueOrDefault<Parallelogram3>($"{{{param}}}.component.tracker.lowlevel.builtInDisplayArea"));
            });
        }

        private void UpdateSelectedTrackingSpaceGeometriesSubscription(string param, Uri uri, string selectedTrackingSpace) {
            if (ConditionalDispose(param, _selectedTrackingSpaceSubscriptions, () => param.IsNullOrEmpty() || uri == null)) {
                return;
            }

            // The geometry entry is keyed by the tracker url, the tracking space and the internal
            // screen's mounting cradle, which the identifier's string cast combines into one path
            // root.
            string cradle = _stateManager.GetStateValueOrDefault<string>("global.trackingSpaces.internalScreen.mountingCradle");
            var trackingSpaceGeometryIdentifier = new TrackingSpaceGeometryIdentifier(uri, selectedTrackingSpace, cradle);
            PropertyPath selectedTrackingSpacePath = SelectedMonitorProvider.TrackingSpaceGeometriesPath.AddParameterRoot((string)trackingSpaceGeometryIdentifier);

            _selectedTrackingSpaceGeometrySubscriptions.GetOrAdd(param, new SerialDisposable()).Disposable = _stateManager.CreateSimpleStateChangedObservable<IPropertyBag>(selectedTrackingSpacePath).Subscribe((geometry) => {
                UpdateScreenPlane(param, uri, selectedTrackingSpace, _stateComponentManager.GetStateValueOrDefault<Parallelogram3>($"{{{param}}}.component.tracker.lowlevel.builtInDisplayArea"));
            });
        }

        /// <summary>
        /// Unlike the eligibility lookup, this one ignores IsPluggedIn. It returns null when no
        /// screen has that InstanceId and throws if several do.
        /// </summary>
        private ScreenInformationComponent GetScreenIdForTrackingSpace(string trackingSpace) {
            IEnumerable<ScreenInformationComponent> screens = _stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens").Cast<ScreenInformationComponent>();
            return screens.SingleOrDefault(screen => screen.ScreenInformation.InstanceId.ToString().Equals(trackingSpace));
        }

        /// <summary>
        /// TryUpdate replaces the value only if it still equals the one just read, and the indexer
        /// throws if param has no screen id. The new id is then published through the getter and
        /// handed to the primary screen component.
        /// </summary>
        private void UpdateTrackedScreenIdForParam(string param, int screenId) {
            _screenIds.TryUpdate(param, screenId, _screenIds[param]);
            _screenIdGetter.SetValue(param, screenId);
            _primaryScreenInformationComponents[param].UpdateScreenId(screenId);
        }

        /// <summary>
        /// Resubscribes first, so the subscriptions stay in place to catch a later change even when
        /// the display area turns out empty.
        /// </summary>
        private void UpdateScreenPlane(string param, Uri uri, string trackingSpace, Parallelogram3 displayArea) {
            UpdateSubscriptions(param, uri, trackingSpace);

            // An empty display area is not published; instead the tracker is flagged so the next
            // EvaluateEligibility runs the full check again.
            if (displayArea == Parallelogram3.Empty) {
                this.LogDebug($"No screen plane could be found. Marked for re-evaluation");
                SetNeedsReEvaluation(param);
                return;
            }

            this.LogDebug($"Screen plane dependencies changed, recomputing screen plane");
            // Stores the plane for GetScreenPlane and publishes it under param.
            _screenPlanes.AddOrUpdate(param, displayArea, (_, __) => displayArea);
            _screenPlaneGetter.SetValue(param, displayArea);
        }

        private Uri GetUri(string param) {
            var trackerUrl = _stateComponentManager.GetStateValue<string>($"{{{param}}}.component.tracker.lowlevel.url");
            // new Uri throws when the url is null or malformed, so Activate fails in that case.
            return new Uri(trackerUrl);
        }
    }
}
