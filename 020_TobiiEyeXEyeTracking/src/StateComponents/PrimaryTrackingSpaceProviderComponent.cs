using System;
using System.Reactive;
using System.Reactive.Linq;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// The <see cref="PrimaryTrackingSpaceProviderComponent"/> has responsibility to determine which physical tracking space the user wants to use as the primary tracking space.
    /// </summary>
    public class PrimaryTrackingSpaceProviderComponent : ValueStateComponentBase
    {
        /// <summary>
        /// Both paths are keyed by the component id string passed to AddValueByContainer, so each
        /// instance publishes its own status and component.
        /// </summary>
        private static readonly PropertyPath PrimaryTrackingSpaceValidationStatusPath = new PropertyPath("component.tracker.trackingSpaces.primary.validationStatus");
        private static readonly PropertyPath TrackingSpaceComponentPath = new PropertyPath("component.tracker.trackingSpaces.primary.trackingSpaceComponent");

        private readonly int _id;
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly ValueContainer<ConfigurationStatus> _validationStatusContainer;
        private readonly ValueContainer<TrackerScreenComponent> _trackerScreenComponentContainer; 
        private IDisposable _trackingSpacesChangedSubscription;
        private readonly IObservable<Unit> _displaySettingsChangedObserver;
        private readonly IObservable<Unit> _primaryTrackingSpaceChangedObserver;
        private readonly IObservable<Unit> _screenPlanesChangedObserver;
        private readonly IObservable<Unit> _mountingCradleChangedObserver;

        public PrimaryTrackingSpaceProviderComponent(int id, IStateManager stateManager, IStateComponentManager stateComponentManager)
        {
            _id = id;
            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;
            // Starts as Unknown until the first ReEvaluate runs during Activate.
            _validationStatusContainer = AddValueByContainer(PrimaryTrackingSpaceValidationStatusPath, ConfigurationStatus.Unknown, _stateManager, _id.ToString());
            _trackerScreenComponentContainer = AddValueByContainer<TrackerScreenComponent>(TrackingSpaceComponentPath, null, _stateManager, _id.ToString());
            // Each source is mapped to Unit so the four signals, which carry different value
            // types, can be merged into one trigger.
            _displaySettingsChangedObserver = stateManager.CreateSimpleStateChangedObservable<bool>("signal.component.trackingSpace.allScreens.changed").Select(_ => Unit.Default);
            _screenPlanesChangedObserver = stateManager.CreateSimpleStateChangedObservable<object>("signal.configuration.screenPlanes.changed").Select(_ => Unit.Default);
            _primaryTrackingSpaceChangedObserver = stateManager.CreateSimpleStateChangedObservable<string>(SelectedMonitorProvider.TrackerPrimaryTrackingSpaceChangedPath).Select(_ => Unit.Default);
            _mountingCradleChangedObserver = stateManager.CreateSimpleStateChangedObservable<string>("global.trackingSpaces.internalScreen.mountingCradle").Select(_ => Unit.Default);
        }

        /// <summary>
        /// Eligible only for the param that equals this component's id in string form.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return param.Equals(_id.ToString());
        }

        public override bool Activate(string param)
        {
            // A second Activate for an already active param returns early, so the subscription is
            // not created twice.
            if (_isActiveForPaths.TryGetValue(param, out bool hasActivated) && hasActivated)
            {
                // Already activated
                return true;
            }

            // Subscribe to events to transition our state
            // First we subscribe...
            EnableObservables();
            // Then we initially try once, to see if our current state fullfills our requirements
            ReEvaluate(param);
            // And finally we mark ourselves as active
            return base.Activate(param);
        }

        /// <summary>
        /// Disposes the single merged subscription regardless of param and marks the last published
        /// tracker screen component inactive.
        /// </summary>
        public override bool DeActivate(string param)
        {
            _trackingSpacesChangedSubscription.Dispose();

            _trackerScreenComponentContainer.Value?.SetIsInactive();

            return base.DeActivate(param);
        }

        /// <summary>
        /// Any one of the four signals triggers a full ReEvaluate with this component's own id as
        /// param.
        /// </summary>
        private void EnableObservables()
        {
            // This evaluation chain reevaluates when a change in displays, screen planes, primary tracking space or mounting cradle is signaled
            _trackingSpacesChangedSubscription = _displaySettingsChangedObserver.Merge(_screenPlanesChangedObserver).Merge(_primaryTrackingSpaceChangedObserver).Merge(_mountingCradleChangedObserver).Subscribe(_ =>
           {
               ReEvaluate(_id.ToString());
           });
        }

        /// <summary>
        /// Always builds a fresh TrackerScreenComponent rather than updating the old one; the old
        /// one is deactivated first so two are never active at once.
        /// </summary>
        public void ReEvaluate(string param)
        {
            // Only one tracking space should be active at a time, so first clean up the last one that was active
            _trackerScreenComponentContainer.Value?.SetIsInactive();

            // Create new provider
            var tspc = new TrackerScreenComponent(_id, _stateManager, _stateComponentManager);

            // Resolve screen dependencies
            var validationStatus = tspc.ResolveScreenDependencies();

            // Only an Ok status publishes the new component; any other status publishes null, so
            // readers must handle a null component alongside a non-Ok status.
            if (validationStatus == ConfigurationStatus.Ok)
            {
                // Activate and set container
                tspc.SetIsActive();
                // The validation status is written after the component, so a reader seeing the new
                // status also finds the matching component.
                _trackerScreenComponentContainer.Value = tspc;
            }
            else
            {
                // Clear out container
                _trackerScreenComponentContainer.Value = null;
            }

            // Set validation status
            _validationStatusContainer.Value = validationStatus;
        }
    }
}
