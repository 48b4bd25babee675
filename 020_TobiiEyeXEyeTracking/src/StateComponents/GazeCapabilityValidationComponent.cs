/*
 * Computes a gaze capability configuration status for each tracker parameter and publishes it
 * under GazeCapabilityValidationPath. The status combines the primary tracking space validation
 * status with the user profile validation status, and tracking space problems take precedence over
 * profile problems. A parameter is eligible only when its tracker lists the Gaze stream type.
 * Activate must run first for a param: it subscribes to both input states, then computes and
 * stores the initial status, and DeActivate drops that status and disposes both subscriptions. The
 * initial computation and both change handlers run under one shared lock, so they never
 * interleave.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class GazeCapabilityValidationComponent : ValueStateComponentBase
    {
        // Current configuration status for each stream param
        private readonly ConcurrentDictionary<string, GazeCapabilityValidationStatus> _validationStatusPerParam = new ConcurrentDictionary<string, GazeCapabilityValidationStatus>();
        // Lock used when validation status is calculated and used.
        // All states that can affect the configuration status are partially retrieved under this lock.
        // This way the config status will never be made available for a combinations of state values.
        private readonly object _changeValidationStatusLock = new object();
        // Keeping track of the internal observables
        private readonly ConcurrentDictionary<string, IDisposable> _disposablesPerParam = new ConcurrentDictionary<string, IDisposable>();

        // Needed states
        private static readonly PropertyPath TrackerStreamTypeIdsPath = new PropertyPath("component.tracker.lowlevel.streamTypeIds");
        /// <summary>
        /// Per-param input state; ConfigurationValid here is what allows the user profile status to
        /// matter.
        /// </summary>
        private static readonly PropertyPath PrimaryTrackingSpaceValidationStatusPath = new PropertyPath("component.tracker.trackingSpaces.primary.validationStatus");
        /// <summary>
        /// Per-param input state, only consulted once the tracking space is ConfigurationValid.
        /// </summary>
        private static readonly PropertyPath UserProfileValidationStatusPath = new PropertyPath("component.tracker.trackingSpaces.profile.validationStatus");

        // Sets
        public static readonly PropertyPath GazeCapabilityValidationPath = new PropertyPath("component.tracker.capabilities.streams.gaze.validationStatus");

        // State manager
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStateManager _stateManager;

        /// <summary>
        /// Used to push a newly computed status for a param; the getter registered in the
        /// constructor serves reads from _validationStatusPerParam.
        /// </summary>
        private readonly ValueGetter<ConfigurationStatus> _valueGetter;

        /// <summary>
        /// Declares the three input states this component depends on and registers the output path.
        /// Its getter converts the stored per-param status, so a param that was never activated (or
        /// was deactivated) has no dictionary entry and the ConcurrentDictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public GazeCapabilityValidationComponent(IStateComponentManager stateComponentManager, IStateManager stateManager)
        {
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;
            AddNeededPath(TrackerStreamTypeIdsPath, true);
            AddNeededPath(PrimaryTrackingSpaceValidationStatusPath, true);
            AddNeededPath(UserProfileValidationStatusPath, true);
            _valueGetter = AddValueByGetter<ConfigurationStatus>(GazeCapabilityValidationPath, param => GazeCapabilityValidationStatusToConfigurationStatus(_validationStatusPerParam[param]), stateManager);
        }

        // Keep in sync with Tobii.EyeX.Config.ConfigurationStatus
        // UnknownUserProfile is internal-only
        private enum GazeCapabilityValidationStatus
        {
            /// <summary>
            /// Each member except UnknownUserProfile has the same numeric value as its
            /// ConfigurationStatus counterpart; UnknownUserProfile has no counterpart and is
            /// reported outward as IncompleteUserProfile by the conversion below.
            /// </summary>
            ConfigurationValid = ConfigurationStatus.ConfigurationValid,
            InvalidMonitorConfiguration = ConfigurationStatus.InvalidMonitorSetup,
            IncompleteMonitorConfiguration = ConfigurationStatus.IncompleteMonitorSetup,
            TrackedMonitorNotAvailableForBuiltInTracker = ConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker,
            IncompleteUserProfile = ConfigurationStatus.IncompleteUserProfile,
            NoCalibration = ConfigurationStatus.NoCalibration,
            UnknownUserProfile = 10000,
        }

        /// <summary>
        /// A param is eligible only if the tracker's stream type ids for that param contain Gaze;
        /// otherwise it returns false with a GazeCapabilityEvaluationError.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            var hasGazeSetTask = _stateComponentManager.GetStateValue<IEnumerable<StreamTypeId>>(TrackerStreamTypeIdsPath.AddParameterRoot(param));
            if (hasGazeSetTask.Contains(StreamTypeId.Gaze))
            {
                return true;
            }
            evaluationError = new GazeCapabilityEvaluationError();
            return false;
        }

        /// <summary>
        /// Subscriptions are created before the initial status is computed; a handler firing
        /// meanwhile on another thread waits on the lock and applies after the initial value is
        /// stored.
        /// </summary>
        public override bool Activate(string param)
        {
            if (base.Activate(param))
            {
                // Observe the needed states for determining any change
                ObserveTrackingSpaceValidationStatusChangeForParam(param);
                ObserveUserProfileValidationStatusChangeForParam(param);
                // Note that no values are fed off to the params without tracking the needed states.
                // This is done to not block any initial consumers of the state values.
                lock (_changeValidationStatusLock)
                {
                    // Tracking space is checked first; the profile is read only if the tracking
                    // space is ConfigurationValid, and a missing state yields Unknown.
                    var validationStatus = ValidateConfiguration(param);
                    // Example: tracking space ConfigurationValid and no profile state gives
                    // Unknown, stored as UnknownUserProfile (read back as IncompleteUserProfile).
                    // If the tracking space state itself is missing, Unknown is converted to
                    // InvalidMonitorConfiguration, which makes the profile handler ignore profile
                    // updates until the tracking space changes.
                    _validationStatusPerParam[param] = validationStatus == ConfigurationStatus.Unknown && ValidateTrackingSpace(param) == ConfigurationStatus.ConfigurationValid
                        ? GazeCapabilityValidationStatus.UnknownUserProfile
                        : ConfigurationStatusToGazeCapabilityValidationStatus(validationStatus);
                    // Publishes the combined ConfigurationStatus as computed, not the converted
                    // stored value.
                    _valueGetter.SetValue(param, validationStatus);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes Activate for the param: forgets its stored status and active flag, then disposes
        /// the combined subscriptions so no handler writes the param again.
        /// </summary>
        public override bool DeActivate(string param)
        {
            if (base.DeActivate(param))
            {
                _validationStatusPerParam.TryRemove(param, out _);
                _isActiveForPaths.TryRemove(param, out bool _);
                // Both observe methods write to the same key with AddOrUpdate, combining their
                // disposables, so disposing the stored one releases both subscriptions.
                if (_disposablesPerParam.TryRemove(param, out var disposable))
                {
                    disposable.Dispose();
                }
                return true;
            }

            return false;
        }

        #region Complementary observable methods

        /// <summary>
        /// Reacts to primary tracking space status changes for the param. A non-valid status is
        /// stored and published as is. A valid one triggers a re-read of the user profile status,
        /// because the profile may only now be valid in this environment.
        /// </summary>
        private void ObserveTrackingSpaceValidationStatusChangeForParam(string param)
        {
            var validationStatusObservable = _stateManager.CreateSimpleStateChangedObservable<ConfigurationStatus>(PrimaryTrackingSpaceValidationStatusPath.AddParameterRoot(param));
            var subscriber = validationStatusObservable.Subscribe(status =>
            {
                lock (_changeValidationStatusLock)
                {
                    // Profile needs to be revalidated if tracking space config is valid, as it could now be valid in this environment
                    if (status == ConfigurationStatus.ConfigurationValid)
                    {
                        // Skips the profile re-read when the param is already fully valid.
                        if (_validationStatusPerParam.TryGetValue(param, out var prevValidationStatus) && prevValidationStatus == GazeCapabilityValidationStatus.ConfigurationValid)
                        {
                            // No change in validation status, still ConfigurationValid
                            return;
                        }

                        // Could have changed after change of primary tracking space
                        status = ValidateUserProfile(param);

                        // With a valid tracking space but no profile state, it stores
                        // UnknownUserProfile and returns without publishing.
                        if (status == ConfigurationStatus.Unknown)
                        {
                            // Valid tracking space with unknown profile status => unknown profile status
                            _validationStatusPerParam.AddOrUpdate(
                                param,
                                GazeCapabilityValidationStatus.UnknownUserProfile,
                                (_, __) => GazeCapabilityValidationStatus.UnknownUserProfile
                            );
                            return;
                        }
                    }
                    // Example: status IncompleteMonitorSetup is stored as
                    // IncompleteMonitorConfiguration and published; a profile status read after a
                    // valid tracking space is stored and published instead.
                    _validationStatusPerParam.AddOrUpdate(
                        param,
                        ConfigurationStatusToGazeCapabilityValidationStatus(status),
                        (_, __) => ConfigurationStatusToGazeCapabilityValidationStatus(status)
                    );
                    _valueGetter.SetValue(param, status);
                }
            });
            // Disposing the composite ends the subscription and also disposes the observable.
            var disposable = new CompositeDisposable(validationStatusObservable, subscriber);
            // Replaces any entry for the param. Activate calls this before the profile observer,
            // which then combines its disposable with this one.
            _disposablesPerParam.AddOrUpdate(param, disposable, (_, __) => disposable);
        }

        /// <summary>
        /// Reacts to user profile status changes for the param, but only after Activate has stored
        /// an initial status; before that the change is ignored.
        /// </summary>
        private void ObserveUserProfileValidationStatusChangeForParam(string param)
        {
            var validationStatusObservable = _stateManager.CreateSimpleStateChangedObservable<ConfigurationStatus>(UserProfileValidationStatusPath.AddParameterRoot(param));
            var subscriber = validationStatusObservable.Subscribe(status =>
            {
                lock (_changeValidationStatusLock)
                {
                    if (_validationStatusPerParam.TryGetValue(param, out var prevValidationStatus)) // Avoid reporting changes when tracking space configuration prevents it from being calculated
                    {
                        // While the stored status is a monitor configuration problem, profile
                        // changes are not reported, because the tracking space status must be
                        // resolved first. TrackedMonitorNotAvailableForBuiltInTracker is not in
                        // this check, so a profile change overwrites it.
                        if (prevValidationStatus == GazeCapabilityValidationStatus.IncompleteMonitorConfiguration ||
                            prevValidationStatus == GazeCapabilityValidationStatus.InvalidMonitorConfiguration)
                        {
                            // Incomplete tracking space config reporting takes precedence
                            return;
                        }
                        if (prevValidationStatus == GazeCapabilityValidationStatus.ConfigurationValid &&
                            status == ConfigurationStatus.ConfigurationValid)
                        {
                            // No change in validation status, still ConfigurationValid
                            return;
                        }
                        // Example: stored UnknownUserProfile and a new profile status
                        // NoCalibration gives stored NoCalibration, which is then published.
                        _validationStatusPerParam.AddOrUpdate(
                            param,
                            ConfigurationStatusToGazeCapabilityValidationStatus(status),
                            (_, __) => ConfigurationStatusToGazeCapabilityValidationStatus(status)
                        );
                        _valueGetter.SetValue(param, status);
                    }
                }
            });
            var disposable = new CompositeDisposable(validationStatusObservable, subscriber);
            // Combines with the tracking space observer's disposable already stored for the param,
            // so a single Dispose in DeActivate releases both.
            _disposablesPerParam.AddOrUpdate(param, disposable, (_, existing) => new CompositeDisposable(existing, disposable));
        }

        /// <summary>
        /// Returns the first non-valid status, checking the tracking space before the profile;
        /// ConfigurationValid only when both are valid.
        /// </summary>
        private ConfigurationStatus ValidateConfiguration(string param)
        {
            var tsStatus = ValidateTrackingSpace(param);
            if (tsStatus != ConfigurationStatus.ConfigurationValid)
            {
                return tsStatus;
            }
            return ValidateUserProfile(param);
        }

        // If state is missing => Unknown status 
        private ConfigurationStatus ValidateUserProfile(string param)
        {
            // A missing profile state yields Unknown rather than an error.
            if (!_stateComponentManager.TryGetStateValue<ConfigurationStatus>(out var value, UserProfileValidationStatusPath.AddParameterRoot(param)))
            {
                return ConfigurationStatus.Unknown;
            }
            return value;
        }

        // If state is missing => Unknown tracking space status 
        private ConfigurationStatus ValidateTrackingSpace(string param)
        {
            // A missing tracking space state yields Unknown, which callers treat as not valid.
            if (!_stateComponentManager.TryGetStateValue<ConfigurationStatus>(out var value, PrimaryTrackingSpaceValidationStatusPath.AddParameterRoot(param)))
            {
                return ConfigurationStatus.Unknown;
            }
            return value;
        }

        #endregion Complementary observable methods

        #region Enum conversion methods

        /// <summary>
        /// Maps a stored status to its outward value; UnknownUserProfile becomes
        /// IncompleteUserProfile, and any unlisted value throws ArgumentException.
        /// </summary>
        private static ConfigurationStatus GazeCapabilityValidationStatusToConfigurationStatus(GazeCapabilityValidationStatus validationStatus)
        {
            switch (validationStatus)
            {
                case GazeCapabilityValidationStatus.ConfigurationValid:
                    return ConfigurationStatus.ConfigurationValid;
                case GazeCapabilityValidationStatus.InvalidMonitorConfiguration:
                    return ConfigurationStatus.InvalidMonitorSetup;
                case GazeCapabilityValidationStatus.IncompleteMonitorConfiguration:
                    return ConfigurationStatus.IncompleteMonitorSetup;
                case GazeCapabilityValidationStatus.TrackedMonitorNotAvailableForBuiltInTracker:
                    return ConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker;
                case GazeCapabilityValidationStatus.IncompleteUserProfile:
                    return ConfigurationStatus.IncompleteUserProfile;
                case GazeCapabilityValidationStatus.NoCalibration:
                    return ConfigurationStatus.NoCalibration;
                case GazeCapabilityValidationStatus.UnknownUserProfile:
                    return ConfigurationStatus.IncompleteUserProfile;
                default:
                    throw new ArgumentException("No conversion implemented for validationStatus");
            }
        }

        /// <summary>
        /// Maps an input status to the stored form; Unknown becomes InvalidMonitorConfiguration,
        /// and any unlisted value throws ArgumentException, which inside a subscription handler
        /// propagates out of that notification.
        /// </summary>
        private static GazeCapabilityValidationStatus ConfigurationStatusToGazeCapabilityValidationStatus(ConfigurationStatus validationStatus)
        {
            switch (validationStatus)
            {
                case ConfigurationStatus.ConfigurationValid:
                    return GazeCapabilityValidationStatus.ConfigurationValid;
                case ConfigurationStatus.InvalidMonitorSetup:
                    return GazeCapabilityValidationStatus.InvalidMonitorConfiguration;
                case ConfigurationStatus.IncompleteMonitorSetup:
                    return GazeCapabilityValidationStatus.IncompleteMonitorConfiguration;
                case ConfigurationStatus.IncompleteUserProfile:
                    return GazeCapabilityValidationStatus.IncompleteUserProfile;
                case ConfigurationStatus.NoCalibration:
                    return GazeCapabilityValidationStatus.NoCalibration;
                case ConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker:
                    return GazeCapabilityValidationStatus.TrackedMonitorNotAvailableForBuiltInTracker;
                case ConfigurationStatus.Unknown:
                    return GazeCapabilityValidationStatus.InvalidMonitorConfiguration;
                default:
                    throw new ArgumentException("No conversion implemented for validationStatus");
            }
        }

        #endregion Enum conversion methods
    }

    /// <summary>
    /// Error returned by EvaluateEligibility when the tracker for the param does not list the Gaze
    /// stream type.
    /// </summary>
    class GazeCapabilityEvaluationError : StateComponentEvaluationError
    {
        public GazeCapabilityEvaluationError() : base() { }
    }
}
