/*
 * Validates a tracker's low-level state per tracker parameter, which must be an integer id in
 * string form, and publishes an isValid flag and an error list for it. The constructor declares
 * the input paths and registers IsValid and GetErrors as getters, and both of them run Validate,
 * which reads the inputs and hands them to a subclass's check. Activate subscribes to display-area
 * changes, which flag the tracker for re-evaluation and drop its cached errors.
 * EvaluateEligibility and NeedsReEvaluation read that flag. The error cache is shared between
 * getters and change handlers and is guarded by one lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public abstract class TrackerStateValidationComponentBase : ValueStateComponentBase
    {
        /// <summary>
        /// Used to read per-tracker values by prefixing a relative path with the tracker parameter.
        /// </summary>
        protected readonly IStateManager StateManager;
        private ValueStateComponentBase.ValueGetter<bool> _isValidGetter;
        private ValueStateComponentBase.ValueGetter<IEnumerable<string>> _errorGetter;
        /// <summary>
        /// These paths are relative; reads prefix them with "{" + param + "}.", so param "3" reads
        /// "{3}.component.tracker.platform.hardwareType".
        /// </summary>
        private readonly PropertyPath _hardwareTypePath = new PropertyPath("component.tracker.platform.hardwareType");
        private readonly PropertyPath _displayAreaPath = new PropertyPath("component.tracker.lowlevel.builtInDisplayArea");
        private readonly PropertyPath _platformTypePath = new PropertyPath("component.tracker.lowlevel.platformType");
        private readonly PropertyPath _streamTypeIds = new PropertyPath("component.tracker.lowlevel.streamTypeIds");
        protected readonly PropertyPath IntegrationTypePath = new PropertyPath("component.tracker.lowlevel.integrationType");
        private readonly PropertyPath _isValidPath = new PropertyPath("component.tracker.validation.isValid");
        private readonly PropertyPath _errorPath = new PropertyPath("component.tracker.validation.errors");
        private readonly PropertyPath _eyeTrackerInfoPath = new PropertyPath("component.tracker.lowlevel.eyeTrackerInfo");

        /// <summary>
        /// Keyed by tracker parameter; each list is created once, then cleared and refilled by
        /// every validation.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> _validationErrors = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Holds trackers whose display area changed since activation; only DeActivate removes an
        /// entry.
        /// </summary>
        private readonly ConcurrentDictionary<int, bool> _needReEvaluationForTracker = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Display-area subscriptions by tracker id, disposed in DeActivate.
        /// </summary>
        private readonly ConcurrentDictionary<int, IDisposable> _subscriptions = new ConcurrentDictionary<int, IDisposable>();
        /// <summary>
        /// Serializes validation and invalidation, because Validate clears and refills a list that
        /// GetErrors may hand out.
        /// </summary>
        private readonly object _lock = new object();

        protected TrackerStateValidationComponentBase(IStateManager stateManager, IStateSetter stateSetter, int rank)
        {
            if (stateManager == null)
            {
                throw new ArgumentNullException(nameof(stateManager));
            }

            StateManager = stateManager;

            // Every path that Validate or EvaluateEligibility reads is declared as needed before
            // the getters are registered.
            AddNeededPath(_hardwareTypePath, true);
            AddNeededPath(_displayAreaPath, true);
            AddNeededPath(_streamTypeIds, true);
            AddNeededPath(IntegrationTypePath, true);
            AddNeededPath(_platformTypePath, true);
            AddNeededPath(_eyeTrackerInfoPath, true);


            // Both getters rebuild the same cached list, so reading either one refreshes the
            // stored errors.
            _isValidGetter = AddValueByGetter(_isValidPath, IsValid, stateSetter);
            _errorGetter = AddValueByGetter(_errorPath, GetErrors, stateSetter);
            Rank = rank;
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            // An active tracker that is not flagged stays eligible without a state read; int.Parse
            // throws for a non-numeric parameter.
            if (_isActiveForPaths.ContainsKey(param) && !_needReEvaluationForTracker.ContainsKey(int.Parse(param)))
            {
                return true;
            }

            // Otherwise the hardware type is read and judged by the subclass hook, which accepts
            // any type by default.
            var hardwareType = StateManager.GetStateValue<string>("{" + param + "}." + _hardwareTypePath.Path);

            return IsCorrectHardwareType(hardwareType);
        }

        public override bool Activate(string param)
        {
            // A second Activate for the same tracker returns early, so no duplicate subscription
            // is made.
            if (_isActiveForPaths.ContainsKey(param))
            {
                return true;
            }

            var id = int.Parse(param);

            // Each display-area change flags the tracker and drops its cached errors, so the next
            // GetErrors validates again.
            var onDisplayAreaChanged = StateManager.CreateSimpleStateChangedObservable<Parallelogram3>("{" + param + "}." + _displayAreaPath.Path)
                .Subscribe(area => HandleRevalidationNeeded(id));

            // TryAdd keeps any subscription already stored under this id.
            _subscriptions.TryAdd(id, onDisplayAreaChanged);
           
            return base.Activate(param);
        }

        public override bool DeActivate(string param)
        {
            // Teardown mirrors Activate: the subscription and any re-evaluation flag for this id
            // are removed, so a later Activate starts unflagged.
            if (_subscriptions.TryRemove(int.Parse(param), out var subscription))
            {
                subscription.Dispose();
            }
            _needReEvaluationForTracker.Remove(int.Parse(param));
            return base.DeActivate(param);
        }

        private void HandleRevalidationNeeded(int id)
        {
            lock (_lock)
            {
                // TryAdd leaves an existing flag in place; once set, the flag makes
                // EvaluateEligibility re-read the hardware type on every call until deactivation.
                _needReEvaluationForTracker.TryAdd(id, true);
                _validationErrors.Remove(id.ToString());
            }
        }

        private bool IsValid(string param)
        {
            lock (_lock)
            {
                // True only when the freshly rebuilt list holds no errors.
                return Validate(param).IsEmpty();
            }
        }

        private IEnumerable<string> GetErrors(string param)
        {
            lock (_lock)
            {
                // A cached list is returned as is; with no entry, which is the case after a
                // display-area change, a new validation runs.
                if (!_validationErrors.TryGetValue(param, out var errors))
                {
                    errors = Validate(param);
                }
                // A copy is returned so that a later Clear in Validate cannot empty a result that
                // a caller already holds.
                return errors.ToArray();
            }
        }

        private List<string> Validate(string param)
        {
            // Reusing one list per parameter keeps the cache entry and the list being filled the
            // same object.
            if (!_validationErrors.TryGetValue(param, out var errors))
            {
                errors = new List<string>();
                _validationErrors[param] = errors;
            }

            // Clearing first stops errors from earlier runs from accumulating.
            errors.Clear();

            // Any exception from a state read or the subclass check becomes an error entry, so
            // IsValid reports false instead of throwing; entries added before the exception stay.
            try
            {
                var displayArea = StateManager.GetStateValue<Parallelogram3>("{" + param + "}." + _displayAreaPath.Path);
                var platformType = StateManager.GetStateValue<string>("{" + param + "}." + _platformTypePath.Path);
                var integrationType = StateManager.GetStateValue<EyeTrackerIntegrationType>("{" + param + "}." + IntegrationTypePath.Path);
                var streamTypeIds = StateManager.GetStateValue<IEnumerable<StreamTypeId>>("{" + param + "}." + _streamTypeIds.Path);
                var eyeTrackerInfo = StateManager.GetStateValue<EyeTrackerInfo>("{" + param + "}." + _eyeTrackerInfoPath.Path);

                Validate(errors, displayArea, platformType, integrationType, streamTypeIds, eyeTrackerInfo);
            }
            catch (Exception ex)
            {
                // For parameter "2" this yields "Error while validating component 2: " followed by
                // the exception message.
                errors.Add($"Error while validating component {param}: {ex.Message}");
            }

            return errors;
        }

        /// <summary>
        /// Subclasses append one message per failed check; an empty list means the tracker is
        /// valid.
        /// </summary>
        protected abstract void Validate(List<string> errors, Parallelogram3 displayArea, string platformType, EyeTrackerIntegrationType integrationType, 
                                         IEnumerable<StreamTypeId> streamTypeIds, EyeTrackerInfo eyeTrackerInfo);

        /// <summary>
        /// The base accepts any hardware type; subclasses narrow it.
        /// </summary>
        protected virtual bool IsCorrectHardwareType(string hardwareType)
        {
            return true;
        }

        public override bool NeedsReEvaluation(string param)
        {
            // False for ids that were never flagged or were removed by DeActivate.
            return _needReEvaluationForTracker.TryGetValue(int.Parse(param), out var result) && result;
        }
    }
}
