/*
 * Gathers one tracker's primary tracking space from the state system: the screen id, the screen
 * information and a live screen plane. It also exposes screen plane updates as an observable.
 * ResolveDependencies must succeed before SetIsActive does anything, and it creates the container
 * that ScreenPlane and ScreenPlaneUpdatedObservable read. Activation attaches the container client
 * as an observer of the state manager and deactivation detaches it, and the observable passes
 * updates on only while active. ResolveScreenDependencies wraps resolution and turns a failure
 * into a configuration status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class TrackerScreenComponent : IComposedStateComponent, ITrackerScreenComponent
    {
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        /// <summary>
        /// Set by each ResolveDependencies call and checked by SetIsActive.
        /// </summary>
        private bool _resolved;
        private IEnumerable<IStateComponentResolveResult> _resolveResult;
        private readonly StateValueContainerClient _containerClient;
        private NotifyingStateValueContainer<Parallelogram3> _screenPlaneContainer;

        private readonly List<PropertyPath> _componentForPaths = new List<PropertyPath>();

        public TrackerScreenComponent(int id, IStateManager stateManager, IStateComponentManager stateComponentManager)
        {
            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;

            TrackerId = id;
            // With id 3 the first needed path is
            // "{3}.component.tracker.trackingSpaces.primary.id".
            NeedsPaths = new List<PropertyPath>()
            {
                $"{{{id}}}.component.tracker.trackingSpaces.primary.id",
                $"{{{id}}}.component.tracker.trackingSpaces.primary.screenPlane",
                $"{{{id}}}.component.tracker.trackingSpaces.primary.screenInformation"                
            };

            _componentForPaths.Add($"{{{id}}}.component.composed.trackerScreen");

            _containerClient = new StateValueContainerClient(_stateManager);

            // Remove the observer that was automatically added
            _stateManager.RemoveObserver(_containerClient);
        }

        public IEnumerable<PropertyPath> NeedsPaths { get; private set; }

        public IEnumerable<PropertyPath> ComponentForPaths
        {
            get
            {
                return _componentForPaths;
            }
        }

        public int TrackerId { get; private set; }
        public int ScreenId { get; private set; }
        public ScreenInformation ScreenInformation { get; private set; }

        public Parallelogram3 ScreenPlane
        {
            get { return _screenPlaneContainer?.Value; }
        }

        /// <summary>
        /// Returns Ok on success and Unknown after a logged exception. Otherwise it looks only at
        /// screen plane configuration errors across all evaluation results and picks by priority:
        /// Corrupted beats InvalidUser, which beats NotAvailable. For example, errors
        /// [NotAvailable, Corrupted] yield Corrupted, and none of these yields Unknown.
        /// </summary>
        public ConfigurationStatus ResolveScreenDependencies()
        {
            // Cleared so that a status is never derived from an earlier attempt's results.
            _resolveResult = null;

            bool isResolved;

            try
            {
                isResolved = ResolveDependencies();
            }
            catch (Exception e)
            {
                this.LogWarning("Exception while resolving tracker/screen dependencies", e);
                return ConfigurationStatus.Unknown;
            }

            if (isResolved) return ConfigurationStatus.Ok;

            var screenPlaneConfigErrors = _resolveResult
                .SelectMany(result => result.ComponentEvaluationResults)
                .Where(result => result.Error is ScreenPlaneConfigurationError)
                .Select(result => result.Error as ScreenPlaneConfigurationError)
                .ToList();

            if (screenPlaneConfigErrors.Any(error => error.Error == ConfigurationStatus.Corrupted))
            {
                return ConfigurationStatus.Corrupted;
            }

            if (screenPlaneConfigErrors.Any(error => error.Error == ConfigurationStatus.InvalidUser))
            {
                return ConfigurationStatus.InvalidUser;
            }

            if (screenPlaneConfigErrors.Any(error => error.Error == ConfigurationStatus.NotAvailable))
            {
                return ConfigurationStatus.NotAvailable;
            }

            return ConfigurationStatus.Unknown;
        }

        public bool ResolveDependencies()
        {
            if (!_stateComponentManager.Resolve(this, out _resolveResult))
            {
                _resolved = false;
                return false;
            }

            // Created on the first successful resolve only, so later resolves reuse the same
            // container and observables already handed out stay attached to it.
            if (_screenPlaneContainer == null)
            {
                _screenPlaneContainer = (NotifyingStateValueContainer<Parallelogram3>)_containerClient.GetNotifyingContainer<Parallelogram3>($"{{{TrackerId}}}.component.tracker.trackingSpaces.primary.screenPlane");
            }

            // Screen id and information are read again on every successful resolve.
            var screenId = _stateComponentManager.GetStateValueOrDefault<int>($"{{{TrackerId}}}.component.tracker.trackingSpaces.primary.id");
            var screenInformation = _stateComponentManager.GetStateValueOrDefault<ScreenInformation>($"{{{TrackerId}}}.component.tracker.trackingSpaces.primary.screenInformation");
            
            ScreenId = screenId;
            ScreenInformation = screenInformation;

            _resolved = true;
            return true;
        }

        public bool SetIsActive()
        {
            // Refuses when not resolved or already active, so the observer is added at most once
            // per activation.
            if (!_resolved || IsActive)
            {
                return false;
            }

            IsActive = true;

            _stateManager.AddObserver(_containerClient);

            return true;
        }

        public bool SetIsInactive()
        {
            if (!IsActive)
            {
                return false;
            }

            _stateManager.RemoveObserver(_containerClient);

            IsActive = false;

            return true;
        }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Requires an earlier successful ResolveDependencies, because the container stays null
        /// until then. Values arriving while inactive are dropped.
        /// </summary>
        public IObservable<Parallelogram3> ScreenPlaneUpdatedObservable
        {
            get
            {
                return _screenPlaneContainer.GetObservable().Where(_ => IsActive);
            }
        }
    }
}
