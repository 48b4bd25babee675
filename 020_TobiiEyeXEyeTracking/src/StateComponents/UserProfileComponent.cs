/*
 * Publishes, per tracker parameter, whether the user profile is valid for the tracker and its
 * primary tracking space, and the mapping data built from that profile. Activate computes initial
 * values synchronously and subscribes to configuration changes and primary screen changes. Each
 * event recomputes the status, and the mapping when the status is Valid. Distinct results go into
 * the per-parameter caches and out through the value getters. The getters read only those caches,
 * so a parameter must be activated before its values can be read. Eligibility requires the tracker
 * to offer a gaze stream.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class UserProfileComponent : ValueStateComponentBase
    {
        private static readonly PropertyPath UserProfileValidationStatusPath = new PropertyPath("component.tracker.trackingSpaces.profile.validationStatus");
        private static readonly PropertyPath UserProfileMappingDataPath = new PropertyPath("component.tracker.trackingSpaces.profile.mappingData");
        private static readonly PropertyPath TrackerStreamTypeIdsPath = new PropertyPath("component.tracker.lowlevel.streamTypeIds");
        private static readonly PropertyPath TrackerUrlPath = new PropertyPath("component.tracker.lowlevel.url");
        private static readonly PropertyPath PrimaryScreenInformationPath = new PropertyPath("component.tracker.trackingSpaces.primary.screenInformation");

        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IConfigurationProvider _configProvider;
        /// <summary>
        /// FromEventPattern attaches a handler per subscriber, so each activated parameter adds its
        /// own ConfigurationChanged handler, which is removed when its subscription is disposed.
        /// </summary>
        private readonly IObservable<Unit> _configurationChangedObserver;
        private readonly ValueGetter<ConfigurationStatus> _validationStatusGetter;
        private readonly ValueGetter<UserProfileMappingData> _mappingDataGetter;

        /// <summary>
        /// All three dictionaries are keyed by the tracker parameter string.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDisposable> _disposablesPerParam = new ConcurrentDictionary<string, IDisposable>();
        private readonly ConcurrentDictionary<string, ConfigurationStatus> _validationStatusPerParam = new ConcurrentDictionary<string, ConfigurationStatus>();
        private readonly ConcurrentDictionary<string, UserProfileMappingData> _mappingDataPerParam = new ConcurrentDictionary<string, UserProfileMappingData>();

        public UserProfileComponent(IStateManager stateManager, IStateComponentManager stateComponentManager, IConfigurationProvider configProvider)
        {
            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;
            _configProvider = configProvider;

            AddNeededPath(TrackerUrlPath, true);

            // The indexers throw KeyNotFoundException for a parameter that has no entry; Activate
            // fills both caches before it returns true.
            _validationStatusGetter = AddValueByGetter(UserProfileValidationStatusPath, param => _validationStatusPerParam[param], stateManager);
            _mappingDataGetter = AddValueByGetter(UserProfileMappingDataPath, param => _mappingDataPerParam[param], stateManager);

            // Event arguments are replaced by Unit so that this stream can be merged with
            // screen-change notifications.
            _configurationChangedObserver = Observable
                .FromEventPattern<EventHandler, EventArgs>(h => configProvider.ConfigurationChanged += h, h => configProvider.ConfigurationChanged -= h)
                .Select(x => Unit.Default);
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            // True only when the tracker's stream type ids include Gaze.
            return _stateComponentManager.GetStateValue<IEnumerable<StreamTypeId>>(TrackerStreamTypeIdsPath.AddParameterRoot(param)).Contains(StreamTypeId.Gaze);
        }

        public override bool Activate(string param)
        {
            // An already active parameter returns early, so no second subscription is created.
            if (_isActiveForPaths.TryGetValue(param, out var isActive) && isActive)
            {
                return true;
            }

            // If base activation fails, nothing is subscribed or cached.
            if (!base.Activate(param))
            {
                return false;
            }

            var primaryParameterChangedObserver = _stateManager.CreateSimpleStateChangedObservable<ScreenInformation>(PrimaryScreenInformationPath.AddParameterRoot(param))
                .Select(x => Unit.Default);
            // Every configuration or primary screen change re-runs validation for this tracker.
            var subscription = _configurationChangedObserver
                .Merge(primaryParameterChangedObserver)
                .Select(_ => ValidateUserProfile(param))
                .Select(validationStatus =>
                {
                    UserProfileMappingData mapping = null;
                    // Mapping data is fetched only for a Valid profile; other statuses carry a
                    // null mapping.
                    if (validationStatus == ConfigurationStatus.Valid)
                    {
                        mapping = GetMappingData(param);
                    }
                    return (status: validationStatus, mapping);
                })
                .DistinctUntilChanged()
                .Subscribe(changed =>
                {
                    // Only a Valid result replaces the mapping; other statuses leave the last
                    // mapping in the cache and getter.
                    var statusChangeRequiresMappingUpdate = changed.status == ConfigurationStatus.Valid;

                    if (statusChangeRequiresMappingUpdate)
                    {
                        _mappingDataPerParam.AddOrUpdate(param, changed.mapping, (a, __) => changed.mapping);
                        _mappingDataGetter.SetValue(param, changed.mapping);
                    }

                    _validationStatusPerParam.AddOrUpdate(param, changed.status, (a, originalStatus) =>
                    {
                        // If we have previously re-validated the user profile to be `Valid` (and have re-mapped
                        // the gaze and updated the mapping matrix, and sent downstream events to use the new matrix),
                        // we need to keep that fact, even we don't conver that state transition in `_validationStatusPerParam`.
                        statusChangeRequiresMappingUpdate |= originalStatus == ConfigurationStatus.Valid;
                        return changed.status;
                    });
                    // The getter is updated after the cache, so reads through either give the same
                    // status.
                    _validationStatusGetter.SetValue(param, changed.status);
                });

            // Kept so DeActivate can dispose the subscription.
            _disposablesPerParam.AddOrUpdate(param, subscription, (_, __) => subscription);

            // The subscription reacts only to later events, so the current values are computed
            // here; with no primary screen information the status is Undefined and the mapping
            // null.
            var currentValidationStatus = ValidateUserProfile(param);
            _validationStatusPerParam.AddOrUpdate(param, currentValidationStatus, (_, __) => currentValidationStatus);

            UserProfileMappingData currentMappingData = null;
            if (currentValidationStatus == ConfigurationStatus.Valid)
            {
                currentMappingData = GetMappingData(param);
            }
            // Unlike the subscription path, this stores null when the profile is not Valid,
            // replacing any earlier mapping.
            _mappingDataPerParam.AddOrUpdate(param, currentMappingData, (_, __) => currentMappingData);

            return true;
        }

        public override bool DeActivate(string param)
        {
            if (_disposablesPerParam.TryRemove(param, out var disposable))
            {
                disposable.Dispose();
            }
            // The cached status and mapping are not removed.
            return base.DeActivate(param);
        }

        private ConfigurationStatus ValidateUserProfile(string param)
        {
            // The Uri constructor throws if the stored url is null or not a valid absolute URI.
            var trackerUri = new Uri(_stateComponentManager.GetStateValue<string>(TrackerUrlPath.AddParameterRoot(param)));
            var trackingSpaceId = _stateComponentManager.GetStateValueOrDefault<ScreenInformation>(
                PrimaryScreenInformationPath.AddParameterRoot(param))?.InstanceId;

            // Without primary screen information or an instance id, Undefined is returned and the
            // configuration provider is not asked.
            if (trackingSpaceId == null)
            {
                return ConfigurationStatus.Undefined;
            }

            return _configProvider.ValidateUserProfile(trackerUri, trackingSpaceId);
        }

        private UserProfileMappingData GetMappingData(string param)
        {
            var trackerUri = new Uri(_stateComponentManager.GetStateValue<string>(TrackerUrlPath.AddParameterRoot(param)));
            var trackingSpaceId = _stateComponentManager.GetStateValueOrDefault<ScreenInformation>(
                PrimaryScreenInformationPath.AddParameterRoot(param))?.InstanceId;
            // The mapping combines the tracker, its tracking space, the current profile name, that
            // profile's tracked eye and the calibration stored for that tracker, space and
            // profile.
            var userProfileName = _configProvider.GetCurrentUserProfile();
            var trackedEyes = _configProvider.GetTrackedEye(userProfileName);
            var calibration = _configProvider.GetCalibration(trackerUri, trackingSpaceId, userProfileName);

            return new UserProfileMappingData()
            {
                Uri = trackerUri,
                TrackingSpaceId = trackingSpaceId,
                UserProfileName = userProfileName,
                TrackedEyes = trackedEyes,
                Calibration = calibration
            };
        }
    }
}
